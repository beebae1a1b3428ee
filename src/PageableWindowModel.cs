/*
 * Base for window view models that show a set of pages. Subclasses supply the pages through
 * ImportPages, which runs lazily on the first read of Pages; the first page then becomes
 * ActivePage. Unload detaches and unloads every page's view model and drops the pages, so a later
 * read imports them afresh.
 */
namespace DirectConnect
{
    using System.Linq;
    using System.Windows;

    using Pritebex.Toolkit;

    public abstract class PageableWindowModel : ObservableObject, IUnloadable
    {
        public object[] Pages
        {
            get
            {
                if (_pages == null)
                {
                    _pages = ImportPages();
                    // Raised from inside the getter because the value changes from null to the
                    // imported array on this first read.
                    RaisePropertyChanged("Pages");
                    // An empty page array leaves ActivePage null.
                    ActivePage = _pages.FirstOrDefault();
                }
                return _pages;
            }
        }

        public object ActivePage
        {
            get { return _activePage; }
            set
            {
                // Reference comparison, so assigning the page that is already active raises no
                // notification.
                if(_activePage != value)
                {
                    _activePage = value;
                    RaisePropertyChanged("ActivePage");
                }
            }
        }

        public void Unload()
        {
            if(_pages != null)
            {
                foreach(var page in _pages)
                {
                    var pageObject = page as FrameworkElement;
                    if(pageObject != null)
                    {
                        var unloadablePage = pageObject.DataContext as IUnloadable;
                        // DataContext is cleared before Unload, so the view's bindings let go
                        // before the view model tears itself down.
                        pageObject.DataContext = null;
                        if (unloadablePage != null)
                            unloadablePage.Unload();
                    }
                }
                _pages = null;
            }
            InnerUnload();
        }

        /// <summary>
        /// Hook for subclass cleanup; it runs after the pages have been released, even when none
        /// were imported.
        /// </summary>
        protected virtual void InnerUnload()
        { 
        }

        protected abstract object[] ImportPages();

        private object[] _pages;
        private object _activePage;
    }
}
