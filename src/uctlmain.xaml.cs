/*
 * WPF control with tabs for the project list, new projects, options and a debug log. On load it
 * fetches all projects through the shared REST client and ticks those already linked to the
 * current workbook. It then chooses a starting tab and fills the layer-name preset fields from
 * user settings. SaveSettings stores the presets and creates any project still typed in the name
 * box. It then rebuilds the current workbook's project list from the ticked items, fetching each
 * one's layers. GlobalClass supplies the client, login state, workbook lookup and the debug log
 * text.
 */
namespace Stratosphere
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Api;
    using Properties;

    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Last list from GetProjects; SaveSettings finds ticked items in it by Id.
        /// </summary>
        private List<Project> projects;

        private string tab = string.Empty;

        /// <summary>
        /// Only records the wanted tab; SelectTab applies it when the control loads.
        /// </summary>
        public string Tab
        {
            get
            {
                return this.tab;
            }
            set
            {
                if (this.tab == value)
                {
                    return;
                }

                this.tab = value;
            }
        }

        public UserControl1()
        {
            this.InitializeComponent();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalClass.UpdateDebugLog("DEBUG INFO", "Tab Selection Changed: " + sender?.ToString());
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalClass.UpdateDebugLog("DEBUG INFO", "List Selection Changed: " + sender?.ToString());
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            GlobalClass.UpdateDebugLog("DEBUG INFO", "Initialized: " + sender?.ToString());
        }

        private void SelectTab()
        {
            // Case-insensitive; "settings" opens options, "newproject" opens the new-project tab,
            // anything else, including empty, opens projects.
            switch (this.tab.ToLower())
            {
                case "settings":
                    this.tabOptions.IsSelected = true;
                    return;
                case "newproject":
                    this.tabNewProject.IsSelected = true;
                    return;
            }

            this.tabProjects.IsSelected = true;
        }

        public void SaveSettings()
        {
            // The combo index is stored as an integer; UserControl_Loaded treats 0 as letter mode.
            Settings.Default.LayerNamePresetType = this.cboLayerPresetSettingType.SelectedIndex;
            Settings.Default.LayerNamePresetValue = this.txtLayerPresetSettingValue.Text;
            Settings.Default.Save();

            // A typed but unsubmitted project name is still created on save.
            if (!string.IsNullOrEmpty(this.txtNewProjectName.Text))
            {
                this.AddNewProject(this.chkNewProjectOpen.IsChecked.Value);
            }

            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            if (workbook == null)
            {
                return;
            }

            var listView = this.FindName("lstProjects") as ListView;
            // Nothing to save if the list was never filled or the user is not logged in.
            if (listView.ItemsSource == null || !GlobalClass.IsLoggedIn())
            {
                return;
            }

            // Cleared first, so unticked projects drop out of the workbook and only ticked ones
            // are added back.
            workbook.Projects.Clear();

            var restClient = GlobalClass.GetRestClient();

            foreach (ProjectListViewItem projectItem in listView.ItemsSource)
            {
                GlobalClass.UpdateDebugLog("DEBUG INFO", "Project: " + projectItem?.ToString());

                if (!projectItem.IsChecked)
                {
                    continue;
                }

                var project = this.projects.Find(p => p.Id == projectItem.Id);
                // One layers request per ticked project; the layers are replaced on every save.
                project.Layers = restClient.GetLayers(project.Id);
                GlobalClass.UpdateDebugLog("DEBUG INFO", "Layers: " + project.Layers?.ToString());

                // Layers can be null when the client is offline, so the project is then added
                // without layers.
                if (project.Layers != null)
                {
                    foreach (var layer in project.Layers)
                    {
                        // Overwrites whatever ProjectId the API returned with the owning project's
                        // Id.
                        layer.ProjectId = project.Id;
                    }
                }

                workbook.Projects.Add(project);
            }
        }

        private void cboLayerPresetSettingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalClass.UpdateDebugLog("DEBUG INFO", "Settings Selection Changed: " + sender?.ToString());
        }

        private void LoadProjects(Project currentProject = null)
        {
            var restClient = GlobalClass.GetRestClient();
            this.projects = restClient.GetProjects();

            // A null list leaves the tabs and the list unchanged.
            if (this.projects == null)
            {
                return;
            }

            this.tabProjects.Visibility = Visibility.Visible;
            this.tabProjects.IsSelected = true;

            var items = new ObservableCollection<ProjectListViewItem>();
            foreach (var project in this.projects)
            {
                // Ticked if it is the project just created or is already linked to the current
                // workbook.
                bool isChecked = project.Id == currentProject?.Id
                    || GlobalClass.FindProject(GlobalClass.currentWorkbookId, project.Id) != null;

                items.Add(new ProjectListViewItem(project.Id, project.Title, isChecked));
            }

            // Ticked items come first, then titles in order: linked Zeta with unlinked Alpha and
            // Beta gives Zeta, Alpha, Beta. The ordered query is evaluated each time the list is
            // enumerated.
            this.lstProjects.ItemsSource = items
                .OrderByDescending(p => p.IsChecked)
                .ThenBy(p => p.Title);
        }

        private void btnAddNewProject_Click(object sender, RoutedEventArgs e)
        {
            this.tabNewProject.IsSelected = true;
            this.txtNewProjectName.Focus();
        }

        private bool AddNewProject(bool openProject = false)
        {
            if (string.IsNullOrEmpty(this.txtNewProjectName.Text))
            {
                MessageBox.Show("Project name cannot be blank");
                return false;
            }

            var restClient = GlobalClass.GetRestClient();
            var project = restClient.NewProject(this.txtNewProjectName.Text);

            // Null when the client is in its offline window or no data came back.
            if (project == null)
            {
                MessageBox.Show("Error adding project to Stratosphere");
                return false;
            }

            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            GlobalClass.UpdateDebugLog("DEBUG INFO", "Current Workbook: " + GlobalClass.currentWorkbookId);
            GlobalClass.UpdateDebugLog("DEBUG INFO", "Current Project: " + project.Id);
            GlobalClass.UpdateDebugLog("DEBUG INFO", "Project List: " + workbook?.Projects.Count.ToString());

            if (openProject)
            {
                string baseUrl = Settings.Default.BaseUrl;
                // The format puts the id at {1} and the token at {2}, giving
                // BaseUrl?token#project/id in the default browser.
                Process.Start(string.Format("{0}?{2}#project/{1}", baseUrl, project.Id, Settings.Default.ApiJsonWebToken));
            }

            // Passing the new project ticks it in the list even though it is not yet linked to the
            // workbook.
            this.LoadProjects(project);
            this.txtNewProjectName.Text = "";
            this.tabProjects.IsSelected = true;

            return true;
        }

        private void txtNewProjectName_KeyUp(object sender, KeyEventArgs e)
        {
            // The Enter key submits the name, with the same open choice as the checkbox.
            if (e.Key == Key.Return)
            {
                this.AddNewProject(this.chkNewProjectOpen.IsChecked.Value);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Projects load before SelectTab, so a successful load does not override the chosen
            // tab.
            this.LoadProjects();
            this.SelectTab();

            this.cboLayerPresetSettingType.SelectedIndex = Settings.Default.LayerNamePresetType;

            // An empty stored value counts as letters, because All is true on an empty string.
            bool presetIsLetters = Settings.Default.LayerNamePresetValue.All(char.IsLetter);

            // Letter mode keeps a letters-only value or falls back to "A"; any other mode keeps a
            // value that is not letters-only or falls back to "1". For example, type 1 with a
            // stored "A" shows "1".
            if (this.cboLayerPresetSettingType.SelectedIndex == 0)
            {
                this.txtLayerPresetSettingValue.Text = presetIsLetters ? Settings.Default.LayerNamePresetValue : "A";
            }
            else
            {
                this.txtLayerPresetSettingValue.Text = presetIsLetters ? "1" : Settings.Default.LayerNamePresetValue;
            }

            // This is a snapshot; the refresh button reads the log again.
            this.txtDebugLog.Text = GlobalClass.debugLog;
        }

        private void btnCopyDebugLog_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(GlobalClass.debugLog);
        }

        private void btnRefreshDebugLog_Click(object sender, RoutedEventArgs e)
        {
            this.txtDebugLog.Text = GlobalClass.debugLog;
        }
    }
}
