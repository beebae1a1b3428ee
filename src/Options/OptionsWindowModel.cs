/*
 * Model of the options window: it builds the option pages and acts as their IOptionsCache, holding
 * edits until they are applied. Pages are found by scanning the assembly for option registrations
 * and are sorted by OrderIndex. Each page gets a view whose DataContext is a page model
 * constructed with this cache. Edits are staged per category ("p2p", "dhcp", "ics") in
 * dictionaries that hold only values that differ from the host profile. A read returns the staged
 * value, or else the profile's public field of that name, read by reflection. UpdateOptions writes
 * the staged values into the profile's config objects, pushes the p2p config and saves the
 * profile. Replacing the profile, at construction or when the wizard reports a save, discards
 * staged edits and raises OptionsReseted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect.Options
{
    public class OptionsWindowModel : PageableWindowModel, IOptionsCache
    {
        /// <summary>
        /// The command must exist before HostProfile is set, because the setter raises
        /// OptionsReseted, which calls UpdateOptionsCommand.RaiseCanExecuteChanged.
        /// </summary>
        public OptionsWindowModel()
        {
            this.UpdateOptionsCommand = new DelegateCommand<object>(this.UpdateOptions, this.CanUpdateOptions);

            IDCContext dcContext = ServiceLocator.GetInstance<IDCContext>();
            this.HostProfile = dcContext.GetHostProfile();

            // Keeps the cached profile in step with saves made elsewhere; InnerUnload removes this
            // subscription.
            dcContext.SubscribeWizardEvent<DCWizardHostProfileSavedEvent>(this.OnWizardHostProfileSaved);
        }

        protected override object[] ImportPages()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            IEnumerable<Registration> objs = Registration.Scan<OptionRegistrationAttribute>(assembly);

            // Pages are sorted ascending by the OrderIndex of each registration's first attribute,
            // so General (OrderIndex 0) comes before any page with a higher index. OrderBy keeps
            // scan order for equal indexes.
            return objs.OrderBy<Registration, int>(result =>
            {
                return ((OptionRegistration)result.Attributes.First<object>()).OrderIndex;

            }).Select<Registration, object>(result =>
            {
                return CreatePage(result);

            }).ToArray();
        }

        private object CreatePage(Registration registration)
        {
            // The page model type needs a constructor that takes this model, as
            // GeneralOptionViewModel does through IOptionsCache.
            object pageModel = Activator.CreateInstance(registration.Type, this);

            OptionRegistration attribute = registration.Attributes.First() as OptionRegistration;
            // The view type is created with its parameterless constructor and then bound to the
            // page model.
            System.Windows.FrameworkElement page = (System.Windows.FrameworkElement)Activator.CreateInstance(attribute.ViewType);

            page.DataContext = pageModel;
            // The window's tab header shows the Tag.
            page.Tag = attribute.Category;

            return page;
        }

        private bool OnWizardHostProfileSaved(object sender, object args)
        {
            // The sender is the wizard context. Re-reading its host profile goes through the
            // HostProfile setter, which discards staged edits when the profile object differs.
            IDCContext dcContext = (IDCContext)sender;
            this.HostProfile = dcContext.GetHostProfile();

            return true;
        }


        private DCHostProfile _hostProfile;
        private DCHostProfile HostProfile
        {
            get
            {
                return this._hostProfile;
            }

            set
            {
                // Runs only when the reference changes, so assigning the same profile keeps the
                // staged edits.
                if (this._hostProfile != value)
                {
                    this._hostProfile = value;

                    // reset the cached options
                    if (this._hostProfile != null
                        && this._hostProfile.p2pSettings != null
                        && this._hostProfile.dhcpSettings != null)
                    {
                        // A profile with both p2p and dhcp settings gets fresh empty maps, which
                        // drops any staged edits.
                        this._p2pOptions = new Dictionary<string, object>();
                        this._dhcpOptions = new Dictionary<string, object>();
                        this._icsOptions = new Dictionary<string, object>();
                    }
                    else
                    {
                        // A profile missing p2p or dhcp settings is stored as null, and the maps
                        // go too, so no edit stays pending against it.
                        this._hostProfile = null;
                        this._p2pOptions = null;
                        this._dhcpOptions = null;
                        this._icsOptions = null;
                    }

                    // Raised after either branch, so pages re-read their values and the command's
                    // CanExecute is refreshed.
                    this.RaiseOptionsReseted();
                }
            }
        }

        private DelegateCommand<Object> _updateOptionsCommand;
        public DelegateCommand<Object> UpdateOptionsCommand
        {
            get
            {
                return this._updateOptionsCommand;
            }

            private set
            {
                this._updateOptionsCommand = value;
            }
        }

        private void UpdateOptions(Object parameter)
        {
            // save p2p options
            Type p2pConfigType = typeof(DCP2PConfig);
            // Relies on running only when CanUpdateOptions is true. The three maps are null or
            // non-null together and are non-null only with a valid profile, so HostProfile and the
            // maps are set here.
            DCP2PConfig p2pSettings = this.HostProfile.p2pSettings;
            
            // Each staged key names a public instance field. For example, a staged ("go_intent",
            // 5) sets p2pSettings.go_intent to 5 if DCP2PConfig has that field; keys without a
            // matching field are skipped without a log.
            foreach (KeyValuePair<string, object> pair in this._p2pOptions)
            {
                FieldInfo field = p2pConfigType.GetField(pair.Key, BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(p2pSettings, pair.Value);
                }
            }
            // Cleared after writing, so each staged edit is applied once.
            this._p2pOptions.Clear();

            // save dhcp options
            Type dhcpConfigType = typeof(DCDhcpConfig);
            DCDhcpConfig dhcpSettings = this.HostProfile.dhcpSettings;
            
            foreach (KeyValuePair<string, object> pair in this._dhcpOptions)
            {
                FieldInfo field = dhcpConfigType.GetField(pair.Key, BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(dhcpSettings, pair.Value);
                }
            }
            this._dhcpOptions.Clear();

            // save ics options
            Type icsConfigType = typeof(DCICSConfig);
            DCICSConfig icsSettings = this.HostProfile.icsSettings;
            
            foreach (KeyValuePair<string, object> pair in this._icsOptions)
            {
                FieldInfo field = icsConfigType.GetField(pair.Key, BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(icsSettings, pair.Value);
                }
            }
            this._icsOptions.Clear();

            // notify wizard and save profile
            IDCContext dcContext = ServiceLocator.GetInstance<IDCContext>();
            // The profile is saved only if the context accepts the p2p config, but the dhcp and
            // ics values have already been written into the profile object either way.
            if (dcContext.UpdateP2PConfig(p2pSettings))
            {
                dcContext.SaveHostProfile(this.HostProfile);
            }

            // With every map now empty, this disables the command.
            this.UpdateOptionsCommand.RaiseCanExecuteChanged();
        }

        private bool CanUpdateOptions(Object parameter)
        {
            // True when any category has at least one staged edit; with no valid profile all three
            // maps are null, which gives false.
            return ((_p2pOptions != null && _p2pOptions.Count > 0) || 
                    (_dhcpOptions != null && _dhcpOptions.Count > 0) || 
                    (_icsOptions != null && _icsOptions.Count > 0));
        }


        public event EventHandler OptionsReseted;

        private void RaiseOptionsReseted()
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave it null.
            EventHandler handler = this.OptionsReseted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            this.UpdateOptionsCommand.RaiseCanExecuteChanged();
        }

        public bool SetOption<T>(string category, string key, T value)
        {
            // Dispatches on the category name; an unknown category logs a warning, stages nothing
            // and returns false.
            switch (category)
            {
                case "p2p":
                    return this.SetP2PConfig<T>(key, value);

                case "dhcp":
                    return this.SetDhcpConfig<T>(key, value);

                case "ics":
                    return this.SetICSConfig<T>(key, value);

                default:
                    Logging.Warn("try to get unknown option '{0}:{1}' from options cache.", category, key);
                    return false;
            }
        }

        public T GetOption<T>(string category, string key, T fallbackValue)
        {
            switch (category)
            {
                case "p2p":
                    return this.GetP2PConfig<T>(key, fallbackValue);

                case "dhcp":
                    return this.GetDhcpConfig<T>(key, fallbackValue);

                case "ics":
                    return this.GetICSConfig<T>(key, fallbackValue);

                default:
                    Logging.Warn("try to get unknown option '{0}:{1}' from options cache.", category, key);
                    // An unknown category returns default(T), not fallbackValue: for example 0 for
                    // int or null for IPAddress.
                    return default(T);
            }
        }

        

        protected override void InnerUnload()
        {
            base.InnerUnload();

            IDCContext dcContext = ServiceLocator.GetInstance<IDCContext>();
            // Removes the wizard subscription made in the constructor, so later profile saves no
            // longer reach this model.
            dcContext.UnsubscribeWizardEvent<DCWizardHostProfileSavedEvent>(this.OnWizardHostProfileSaved);
        }

        #region P2P

        // p2p config options
        private Dictionary<string, object> _p2pOptions;

        private T GetP2PConfig<T>(string propertyName, T fallbackValue)
        {
            // _p2pOptions == null means the option object is invalid
            if (this._p2pOptions == null)
            {
                // The lookup order is fallbackValue when there is no valid profile, then a staged
                // edit, then the profile field. For example, go_intent staged as 5 returns 5 even
                // if the profile holds 7.
                return fallbackValue;
            }

            object currentValue = null;
            if (this._p2pOptions.TryGetValue(propertyName, out currentValue))
            {
                // The cast throws InvalidCastException if T does not match the type of the stored
                // value.
                return (T)currentValue;
            }

            Type p2pConfigType = typeof(DCP2PConfig);
            FieldInfo field = p2pConfigType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                // An unknown field is logged and answered with fallbackValue.
                Logging.Error("GetP2PConfig: the specified property {0} is not found.", propertyName);
                return fallbackValue;
            }

            return (T)field.GetValue(HostProfile.p2pSettings);
        }

        private bool SetP2PConfig<T>(string propertyName, T value)
        {
            // _p2pOptions == null means the option object is invalid
            if (this._p2pOptions == null)
            {
                return false;
            }

            Type p2pConfigType = typeof(DCP2PConfig);
            FieldInfo field = p2pConfigType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                // An unknown field is rejected without a log, unlike in GetP2PConfig.
                return false;
            }

            // The new value is compared with the profile's value, not the staged one, so the map
            // keeps only real differences. For example, with profile go_intent 7, setting 3 stages
            // 3 and setting 7 again removes the entry.
            T oldValue = (T)field.GetValue(HostProfile.p2pSettings);
            // Checking both sides handles null: two nulls count as equal and remove the entry, and
            // a null on only one side counts as a change.
            if ((oldValue != null && !oldValue.Equals(value))
                || (value != null && !value.Equals(oldValue)))
            {
                // cache the changed value
                _p2pOptions[propertyName] = value;
            }
            else
            {
                // the value equals the profile's, drop the cached change
                this._p2pOptions.Remove(propertyName);
            }

            // Adding or removing an entry can change whether the apply command is enabled.
            this.UpdateOptionsCommand.RaiseCanExecuteChanged();

            return true;
        }

        #endregion

        #region DHCP

        /// <summary>
        /// Staged dhcp edits, keyed by DCDhcpConfig field name; null while there is no valid
        /// profile.
        /// </summary>
        private Dictionary<string, object> _dhcpOptions;

        /// <summary>
        /// Uses the same lookup order as GetP2PConfig, against the profile's dhcpSettings.
        /// </summary>
        private T GetDhcpConfig<T>(string propertyName, T fallbackValue)
        {
            // _dhcpOptions == null means the option object is invalid
            if (this._dhcpOptions == null)
            {
                return fallbackValue;
            }

            object currentValue = null;
            if (this._dhcpOptions.TryGetValue(propertyName, out currentValue))
            {
                return (T)currentValue;
            }

            Type dhcpConfigType = typeof(DCDhcpConfig);
            FieldInfo field = dhcpConfigType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                Logging.Error("GetDhcpConfig: the specified property {0} is not found.", propertyName);
                return fallbackValue;
            }

            return (T)field.GetValue(HostProfile.dhcpSettings);
        }

        /// <summary>
        /// Uses the same staging rule as SetP2PConfig: a value equal to the profile's field removes
        /// the entry.
        /// </summary>
        private bool SetDhcpConfig<T>(string propertyName, T value)
        {
            // _dhcpOptions == null means the option object is invalid
            if (this._dhcpOptions == null)
            {
                return false;
            }

            Type dhcpConfigType = typeof(DCDhcpConfig);
            FieldInfo field = dhcpConfigType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                return false;
            }

            T oldValue = (T)field.GetValue(HostProfile.dhcpSettings);
            if ((oldValue != null && !oldValue.Equals(value))
                || (value != null && !value.Equals(oldValue)))
            {
                // cache the changed value
                _dhcpOptions[propertyName] = value;
            }
            else
            {
                // the value equals the profile's, drop the cached change
                this._dhcpOptions.Remove(propertyName);
            }

            this.UpdateOptionsCommand.RaiseCanExecuteChanged();

            return true;
        }

        #endregion

        #region ICS

        /// <summary>
        /// Staged ics edits, keyed by DCICSConfig field name; created and nulled together with the
        /// other two maps.
        /// </summary>
        private Dictionary<string, object> _icsOptions;

        /// <summary>
        /// When nothing is staged, a read falls back to the field in the profile's icsSettings.
        /// </summary>
        private T GetICSConfig<T>(string propertyName, T fallbackValue)
        {
            // _icsOptions == null means the option object is invalid
            if (this._icsOptions == null)
            {
                return fallbackValue;
            }

            object currentValue = null;
            if (this._icsOptions.TryGetValue(propertyName, out currentValue))
            {
                return (T)currentValue;
            }

            Type icsConfigType = typeof(DCICSConfig);
            FieldInfo field = icsConfigType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                Logging.Error("GetP2PConfig: the specified property {0} is not found.", propertyName);
                return fallbackValue;
            }

            return (T)field.GetValue(HostProfile.icsSettings);
        }

        /// <summary>
        /// Uses the same staging rule as the other categories, compared against icsSettings.
        /// </summary>
        private bool SetICSConfig<T>(string propertyName, T value)
        {
            // _icsOptions == null means the option object is invalid
            if (this._icsOptions == null)
            {
                return false;
            }

            Type icsConfigType = typeof(DCICSConfig);
            FieldInfo field = icsConfigType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                return false;
            }

            T oldValue = (T)field.GetValue(HostProfile.icsSettings);
            if ((oldValue != null && !oldValue.Equals(value))
                || (value != null && !value.Equals(oldValue)))
            {
                // cache the changed value
                _icsOptions[propertyName] = value;
            }
            else
            {
                // the value equals the profile's, drop the cached change
                this._icsOptions.Remove(propertyName);
            }

            this.UpdateOptionsCommand.RaiseCanExecuteChanged();

            return true;
        }

        #endregion
    }
}
