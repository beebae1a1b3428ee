/*
 * Keeps at most one options window open. Show creates the window and its OptionsWindowModel on
 * first use, and otherwise shows and activates the existing window. Closing the window unloads its
 * model and forgets the window, so the next Show builds a fresh one.
 */
using System;
using Pritebex.Toolkit;
using Pritebex.DCWlan;
using System.Windows;
using DirectConnect.Options;

namespace DirectConnect
{
	public class OptionsService : IOptionsService
	{
        public void Show()
        {
            if (this._optionsWindow == null)
            {
                OptionsWindowModel optionsWindowModel = new OptionsWindowModel();
                this._optionsWindow = new OptionsWindow();

                this._optionsWindow.DataContext = optionsWindowModel;
                this._optionsWindow.Closed += this.OptionsWindow_Closed;
            }

            this._optionsWindow.Show();
            this._optionsWindow.Activate();
        }

        private void OptionsWindow_Closed(Object sender, EventArgs e)
        {
            // The model is read before DataContext is cleared; Unload runs only if the model
            // implements IUnloadable.
            IUnloadable windowUnloader = this._optionsWindow.DataContext as IUnloadable;

            this._optionsWindow.Closed -= this.OptionsWindow_Closed;
            this._optionsWindow.DataContext = null;
            if (windowUnloader != null)
            {
                windowUnloader.Unload();
            }

            this._optionsWindow = null;
            ExperimentalGC.Collect();
        }


        private Window _optionsWindow;

        public bool IsActive
        {
            get
            {
                return (this._optionsWindow != null && this._optionsWindow.IsActive);
            }
        }
    }
}
