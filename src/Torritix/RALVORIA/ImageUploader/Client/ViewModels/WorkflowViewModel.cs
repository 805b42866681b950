/*
 * Drives a step-by-step wizard: page definitions come from PageModelRepository, and each gets a
 * UserControl, a view model and a validator from the injected factories. _index marks the current
 * page, starting at -1 so the first NextPage lands on the first displayable page. NextPage and
 * BackPage skip pages that do not require display, and DisplayPage initializes a page, sets the
 * Next and Back state and activates its model. Page models report progress through WorkCompleted
 * and ButtonState events, handled through OnUiThread, which can advance or reset the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Properties;


namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class WorkflowViewModel : BaseViewModel
    
    {
        #region Variables

        /// <summary>
        /// Filled once in the constructor in repository order; the position in this list is the
        /// wizard step.
        /// </summary>
        private readonly List<Page> _pages;
        private readonly IValidatorFactory _validatorFactory;
        private readonly IContentPageFactory _itemFactory;
        private readonly IPageViewModelFactory _modelFactory;
        /// <summary>
        /// May be null, in which case pages get the application-wide ProjectData.
        /// </summary>
        private readonly ProjectData _projectData;

        /// <summary>
        /// Current page position; it is -1 only until LoadPageItems calls NextPage.
        /// </summary>
        private int _index;
        private bool _canMoveForward;
        /// <summary>
        /// Cancel and the extra button start enabled; Next and Back start disabled until
        /// DisplayPage sets them.
        /// </summary>
        private bool _canCancel = true;
        private bool _extraEnabled = true;
        private bool _canMoveBack;
        private object _pageContent;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes null for ProjectData, so LoadPageItems falls back to
        /// MainApplicationViewModel.Instance.ProjectData.
        /// </summary>
        public WorkflowViewModel()
            : this(
                new PageContentFactory(),
                new ValidatorFactory(),
                new PageViewModelFactory(),
                null)
        {
        }

        public WorkflowViewModel(ProjectData projectData)
            :this(
                new PageContentFactory(),
                new ValidatorFactory(),
                new PageViewModelFactory(),
                projectData)
        {

        }


        public WorkflowViewModel(IContentPageFactory contentFactory, IValidatorFactory validatorFactory, IPageViewModelFactory modelFactory, ProjectData projectData)
            
        {
            this._pages = new List<Page>();
            this._validatorFactory = validatorFactory;
            this._itemFactory = contentFactory;
            this._modelFactory = modelFactory;
            this._projectData = projectData;
            this._index = -1; // set to -1 so NextPage knows to move this to 0.

            // In the designer no pages are loaded, leaving _pages empty and _index at -1.
            if (!this.InDesignMode)
            {
                this.LoadPageItems();
            }
        }

        #endregion

        #region Properties

        public bool CanMoveForward
        {
            get { return this._canMoveForward; }
            set { this._canMoveForward = value; this.OnPropertyChanged("CanMoveForward"); }
        }

        public bool CanMoveBack
        {
            get { return this._canMoveBack; }
            set { this._canMoveBack = value; this.OnPropertyChanged("CanMoveBack"); }
        }

        public object PageContent
        {
            get { return this._pageContent; }
            set { this._pageContent = value; this.OnPropertyChanged("PageContent"); }
        }

        public bool CanCancel
        {
            get { return this._canCancel; }
            set { this._canCancel = value; this.OnPropertyChanged("CanCancel"); }
        }

        public bool ExtraEnabled
        {
            get { return this._extraEnabled; }
            set { this._extraEnabled = value; this.OnPropertyChanged("ExtraEnabled"); }
        }

        public string CancelText
        {
            get
            {
                // On the last page the button reads Exit, matching Cancel, which shuts the
                // application down there.
                return (this._index == this._pages.Count-1) 
                    ? Resources.c_WorkflowControl_Exit
                    : Resources.c_WorkflowControl_Cancel;
            }
        }

        public string ExtraButtonText
        {
            get
            {
                // Before any page is shown _index is -1, so this indexer throws; the catch logs it
                // and returns empty text.
                try
                {
                    var page = _pages[_index];
                    var model = page.PageContent.DataContext as PageViewModelBase;

                    return model != null
                            ? model.RequiresExtraButton
                            : string.Empty;
                }
                catch(Exception e)
                {
                    InternalLogger.LogError("Workflow", 6001, "Error setting extra button.", e);
                    return string.Empty;
                }
            }
        }

        public string NextButtonText
        {
            get
            {
                try
                {
                    var page = _pages[_index];
                    var model = page.PageContent.DataContext as PageViewModelBase;
                    var nextButtonText = model != null
                            ? model.NextButtonText
                            : string.Empty;

                    // A page model that supplies no text, or a missing model, falls back to the
                    // default Next label.
                    return string.IsNullOrEmpty(nextButtonText) 
                        ? Resources.c_WorkflowControl_NextText 
                        : nextButtonText;
                }
                catch (Exception e)
                {
                    InternalLogger.LogError("Workflow", 6003, "Error setting next button.", e);
                    return string.Empty;
                }
            }
        }

        public bool ExtraButtonVisible
        {
            get
            {
                try
                {
                    var page = _pages[_index];
                    var model = page.PageContent.DataContext as PageViewModelBase;

                    return model != null
                            ? model.ExtraButtonVisibility 
                            : false;
                }
                catch (Exception e)
                {
                    InternalLogger.LogError("Workflow", 6002, "Error setting next button.", e);
                    return false;
                }
            }
        }

        public int TotalSteps
        {
            // Counts every loaded page, including those skipped because they do not require
            // display.
            get { return this._pages.Count;}
        }

        public int CurrentStep
        {
            // One-based, so it reads 0 before the first page is shown.
            get { return this._index+1; }
        }

        #endregion

        //commands
        #region Command

        public ICommand NextCommand
        {
            // A new RelayCommand is built on each read; its second predicate runs the current
            // page's validator and reads _pages[_index] each time it is evaluated.
            get
            {
                var predicates = new List<Predicate<object>>()
                {
                    new Predicate<object>((p) => this.CanMoveForward),
                    new Predicate<object>((p) => this.ValidateContentPage(_pages[_index].ContentPage, _pages[_index].Validator))
                };

                return new RelayCommand(
                    (p) => this.NextPage(),
                    predicates.ToArray() );
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand((p) => BackPage(), 
                    (p) => this.CanMoveBack);
            }               
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand((p) => Cancel(),
                    (p) => this.CanCancel);
            }
        }

        public ICommand ExtraButtonCommand
        {
            // The can-execute predicate is always true; ExtraEnabled is not checked here.
            get
            {
                return new RelayCommand((p) => ExtraButton(),
                    (p) => true);
            }
        }

        #endregion

        # region Public Methods

        /// <summary>
        /// Resets every page model, then the shared ProjectData once. All models hold the same
        /// ProjectData instance, so the first model found is enough.
        /// </summary>
        public void ResetWorkflow()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            PageViewModelBase mainModel = null;
            foreach (Page page in this._pages)
            {
                PageViewModelBase model = page.PageContent.DataContext as PageViewModelBase;
                if (model != null)
                {
                    model.Reset();
                    mainModel = mainModel ?? model;
                }
            }

            if(mainModel != null)
            {
                mainModel.ProjectData.Reset();                
            }

            // Page 0 is set before CloseSession because CloseSession closes the session only when
            // _index is 0.
            SetCurrentPage(0);
            this.CloseSession();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Gets a page by index then display's the page's associated UserControl
        /// </summary>
        /// <param name="index">the index of the page to retrieve</param>
        public void SetCurrentPage(int index)
        {
            // The valid range is 0 to Count-1, so an empty list rejects every index.
            if (index < 0 || index > this._pages.Count - 1)
            {
                throw new IndexOutOfRangeException();
            }
            
            // _index changes before the display check, so after the exception below it still
            // points at the non-displayable page.
            this._index = index;

            Page page = this._pages[this._index];


            if (page.ContentPage.RequiresDisplay)
            {
                this.DisplayPage(page);
            }
            else
            {
                throw new Exception("Page is not viewable");
            }

            this.OnPropertyChanged("CurrentStep");
        }

        #endregion

        //lifecycle
        #region Private Methods

        #region Setup Methods
        private void LoadPageItems()
        {
            //get pages
            IModelRepository repo = new PageModelRepository();
            // Pages keep the repository's order, which becomes the wizard order.
            List<Page> pages = repo.GetAll();

            foreach (Page page in pages)
            {

                UserControl userControl = this._itemFactory.Create(page.PageType);

                // A control that already has a DataContext keeps it; otherwise the model factory
                // supplies one, and a null result stops loading.
                if (userControl.DataContext == null)
                {
                    userControl.DataContext = this._modelFactory.Create(page.ViewModelType);

                    if (userControl.DataContext == null)
                    {
                        throw new Exception("DataContext creation failed.");
                    }
                }

                // The model must derive from PageViewModelBase; any other type throws and aborts
                // construction.
                PageViewModelBase model = userControl.DataContext as PageViewModelBase;
                if (model != null)
                {
                    // Every page shares the given ProjectData, or else the application-wide one,
                    // which is what lets ResetWorkflow reset it once.
                    model.ProjectData = this._projectData ?? MainApplicationViewModel.Instance.ProjectData;
                    model.CanMoveBack = page.CanMoveBack;
                }
                else
                {
                    throw new Exception("ViewModel is not of type PageViewModelBase");
                }

                // These subscriptions let each page drive the wizard: finished work advances or
                // resets it, and button events toggle the command flags.
                model.WorkCompleted += this.PageContentOnWorkCompleted;
                model.ButtonState += this.PageButtonState;

                page.PageContent = userControl;
                // ContentPage is the same DataContext object seen as IContentPage; NextPage,
                // BackPage and DisplayPage read RequiresDisplay and Initialize from it.
                page.ContentPage = userControl.DataContext as IContentPage;
                page.Validator = this._validatorFactory.Create(page.ValidatorType);

                this._pages.Add(page);
            }

            // Moves _index from -1 to the first page that requires display and shows it.
            this.NextPage();
        }

        #endregion

        #region PageAction Event Handlers

        private void PageContentOnWorkCompleted(object sender, WorkStateChangedEventArgs e)
        {
            // Unwraps the state and runs the handling through OnUiThread, since the handling sets
            // bound properties and may show a message box.
            OnUiThread(() => PageContentOnWorkCompleted(e.State));
        }

        /// <summary>
        /// Error and an expired session both return to page 0 through ResetWorkflow, the latter
        /// after a message. Complete enables Next and advances at once, though NextPage still asks
        /// the model's ValidateMoveNext first. Any other state enables Next only when it is Ready.
        /// </summary>
        private void PageContentOnWorkCompleted(WorkState state)
        {
            if (state == WorkState.Error)
            {
                this.ResetWorkflow();
            }
            else if (state == WorkState.ExpiredSession)
            {
                MessageBox.Show(
                                Resources.c_WorkflowControl_SessionExpiredText,
                                Resources.c_WorkflowControl_SessionExpiredCaption,
                                MessageBoxButton.OK);

                this.ResetWorkflow();
            }
            else if (state == WorkState.Complete)
            {
                this.CanMoveForward = true;
                this.NextPage();
            }
            else
            {
                this.CanMoveForward = state == WorkState.Ready;
            }
        }

        #endregion

        #region Button State Event Handlers

        private void PageButtonState(object sender, ButtonStateEventArgs e)
        {
            // Unwraps the button and its enabled flag, then applies them through OnUiThread.
            OnUiThread(() => PageButtonState(e.Button, e.Enabled));
        }

        private void PageButtonState(WorkFlowButton button, bool enabled)
        {
            switch (button)
            {
                case WorkFlowButton.Back:
                    this.CanMoveBack = enabled;
                    break;
                case WorkFlowButton.Next:
                    this.CanMoveForward = enabled;
                    break;
                case WorkFlowButton.Cancel:
                    this.CanCancel = enabled;
                    break;
                case WorkFlowButton.extra:
                    this.ExtraEnabled = enabled;
                    break;

            }

            // WPF caches CanExecute results; this asks it to re-evaluate them so bound buttons
            // pick up the new flags. A button outside the four cases changes nothing but still
            // triggers the requery.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Worfflow Manipulstion
        private bool ValidateContentPage(IContentPage page, IContentPageValidator validator)
        {
            // Validates the current page's ContentPage, which is the same object NextCommand
            // passes in.
            return validator.Validate(_pages[this._index].ContentPage);
        }

        private void NextPage()
        {
            // Already on the last page: do nothing. A trailing page that does not require display
            // still becomes _index, while the page before it stays shown.
            if ((this._index + 1) >= this._pages.Count)
            {
                return;
            }

            // From -1 there is no current page to check or deactivate. Otherwise a model whose
            // ValidateMoveNext is false keeps the wizard where it is.
            if (this._index != -1)
            {
                Page page = this._pages[this._index];
                PageViewModelBase model =
                    page.PageContent.DataContext as PageViewModelBase;
                if (model != null)
                {
                    if (!model.ValidateMoveNext)
                        return;

                    model.Deactivate();
                }
            }

            this._index++;

            Page newPage = this._pages[this._index];
            // Non-displayable pages are skipped by recursing. Example: with pages A, B and C where
            // only B needs no display, starting at A the index goes to 1, the recursion checks and
            // deactivates B's model, moves to 2 and shows C, and CurrentStep is raised once per
            // level.
            if (!newPage.ContentPage.RequiresDisplay)
            {
                this.NextPage();
            }
            else
            {
                this.DisplayPage(newPage);
            }

            this.OnPropertyChanged("CurrentStep");
        }

        private void BackPage()
        {
            // On page 0 nothing happens; going back does not consult ValidateMoveNext.
            if (this._index - 1 < 0)
            {
                return;
            }

            // The post-decrement reads the page being left and then moves _index back by one.
            Page page = this._pages[this._index--];
            PageViewModelBase model = page.PageContent.DataContext as PageViewModelBase;
            if (model != null)
            {
                model.Deactivate();
            }

            Page newPage = this._pages[this._index];
            // Non-displayable pages are skipped going back too; if that reaches page 0 and it
            // needs no display, the guard above stops with _index at 0 and nothing newly shown.
            if (!newPage.ContentPage.RequiresDisplay)
            {
                this.BackPage();
            }
            else
            {
                this.DisplayPage(newPage);
            }

            this.OnPropertyChanged("CurrentStep");
        }

        private void DisplayPage(Page page)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // A page that fails to initialize sends the wizard back to page 0; page 0 failing is
            // left as it is, to be tried again by the next reset.
            if (!page.ContentPage.Initialize())
            {
                //reset the page to the first page then return
                if (this._index != 0)
                {
                    this.SetCurrentPage(0);
                }
                Mouse.OverrideCursor = null;
                return;
            }

            // On the last page Next stays off and CancelText is refreshed so the button becomes
            // Exit.
            if (this._index == this._pages.Count - 1)
            {
                this.CanMoveForward = false;
                this.OnPropertyChanged("CancelText");
            }
            else
            {
                // A page that requires work starts with Next disabled; its model enables it later
                // through WorkCompleted or ButtonState.
                this.CanMoveForward = !page.ContentPage.RequiresWork;
            }

            if (this._index == 0)
            {
                this.CanMoveBack = false;
            }
            else
            {
                // Page 0 never allows Back; other pages use their own setting.
                this.CanMoveBack = page.ContentPage.CanMoveBack;
            }

            // These getters read _index, which has already moved, so listeners are told to read
            // them again.
            this.OnPropertyChanged("ExtraButtonText");
            this.OnPropertyChanged("ExtraButtonVisible");
            this.OnPropertyChanged("NextButtonText");
            
            // The content is swapped before Activate, so the model is activated once its control
            // is the one shown.
            this.PageContent = page.PageContent;

            PageViewModelBase model = page.PageContent.DataContext as PageViewModelBase;
            if (model != null)
            {
                model.Activate();
            }

            Mouse.OverrideCursor = null;
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Used for controling the application flow
        /// Bound to the <see cref="CancelCommand"/>
        /// </summary>
        private void Cancel()
        {
            // On the last page Cancel acts as Exit and ends the application without asking.
            if(this._index == this._pages.Count -1){
                // shutdown the applicaiton in the end state
                Application.Current.Shutdown();
                return;
            }

            InternalLogger.LogDebug("WorkflowViewModel", "CANCEL");

            var result = MessageBox.Show(
                Resources.c_WorkflowControl_ResetText,
                Resources.c_WorkflowControl_ResetCaption, MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Only an explicit Yes resets; No leaves the wizard on the current page.
            if (result == MessageBoxResult.Yes)
            {
                InternalLogger.LogInfo("WorkflowViewModel", "User has chosen to CANCEL the process.");
                this.ResetWorkflow();
            }
        }
        
        /// <summary>
        /// Triggers the ExtraButtonHit method in current page
        /// </summary>
        private void ExtraButton()
        {
            // Reads _pages[_index] directly, so it relies on a page being shown.
            Page page = this._pages[_index];
            PageViewModelBase model = page.PageContent.DataContext as PageViewModelBase;

            if(model != null)
            {
                model.ExtraButtonHit();
            }
            
        }
        #endregion

        /// <summary>
        /// Closes the authentication session only when the wizard is at page 0. Failures are logged
        /// without the exception object and not rethrown.
        /// </summary>
        private void CloseSession()
        {
            try
            {
                if (this._index == 0)
                {
                    using (var gateway = new AuthenticationGateway())
                    {
                        gateway.CloseSession();
                    }
                }
            }
            catch (Exception)
            {
                InternalLogger.LogError(
                    "CloseSession", 
                    4007,
                    "Error occurred while closing the session.  The application may need to be restarted.");
            }
        }

        #endregion
    }
}
