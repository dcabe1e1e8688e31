/*
 * Supplies the Excel ribbon and cell context-menu callbacks for the add-in. Office loads the
 * ribbon XML from an embedded resource through GetCustomUI, then calls the named methods to decide
 * visibility, enablement, labels, images and dynamic menu content. Dynamic menus are built as XML
 * strings, and each generated button carries a tag that its onAction callback decodes later.
 * Putting a layer into a cell means setting a formula of the form =Stratosphere<Type>("<project>",
 * "<layer>"), and the view buttons parse that formula back out with a regex. Shared state lives in
 * GlobalClass (login flag, current workbook id, projects and layers) and in the static Ribbon
 * handle, which each action invalidates so Office asks every callback again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Stratosphere.Api;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Web;
using Stratosphere.Setup;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Stratosphere
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class CustomUI : IRibbonExtensibility
    {
        /// <summary>
        /// Namespace for the XElement-built context menu; it is the same namespace that
        /// mnuLayers_getContent writes by hand, because dynamic menu content must declare it on its
        /// root element.
        /// </summary>
        private readonly XNamespace xmlNamespace = "http://schemas.microsoft.com/office/2009/07/customui";
        private readonly string baseUrl = Properties.Settings.Default.BaseUrl;

        /// <summary>
        /// Captures the type suffix, the project id and the layer id in groups 1 to 3. For example,
        /// =StratosphereArea("p1", "l7") gives Area, p1 and l7. The pattern is not anchored, so a
        /// matching call anywhere in the formula is found.
        /// </summary>
        private static readonly Regex StratosphereFormulaRegex = new Regex(@"=Stratosphere(.*)\(\""(.*)\"",\s?\""(.*?)\""\)", RegexOptions.Compiled);

        #region Old Constants
        /// <summary>
        /// Tag prefixes for buttons in the context menu. The default branch of ContextMenuGetAction
        /// recognises a tag by its prefix and takes the rest of it as data.
        /// </summary>
        private const string ProjectMenuAreaButtonTagPrefix = "area-";
        private const string ProjectMenuLengthButtonTagPrefix = "length-";
        private const string ProjectMenuCountButtonTagPrefix = "count-";
        private const string LayerMenuStratosphereFormulaButtonTagPrefix = "insertStratosphereFormula";
        #endregion

        /// <summary>
        /// Set once in RibbonLoad. Every handler that calls Invalidate depends on Office having
        /// loaded the ribbon first.
        /// </summary>
        public static IRibbonUI Ribbon;

        /// <summary>
        /// Ribbon callback called when the ribbon is loaded
        /// </summary>
        /// <param name="ribbonUI"></param>
        public void RibbonLoad(IRibbonUI ribbonUI)
        {
            // Kept so that later handlers can force Office to re-query labels, visibility and menu
            // content.
            Ribbon = ribbonUI;
        }

        /// <summary>
        /// Ribbon callback called with the "btnConnect" button is pressed
        /// </summary>
        /// <param name="control"></param>
        public void btnConnect_Click(IRibbonControl control)
        {
            // Toggles the session: signing out drops the pub/sub subscription, and signing in
            // needs the authentication dialog to return OK.
            if (GlobalClass.IsLoggedIn())
            {
                GlobalClass.PubSubUnsubscribe();
                GlobalClass.isLoggedIn = false;
            }
            else
            {
                var authForm = new frmAuthentication();
                var result = authForm.ShowDialog();
                // A cancelled or failed sign-in returns before Invalidate, so the ribbon state
                // stays as it was.
                if (result != DialogResult.OK) { return; }

                GlobalClass.PubSubSubscribe();
                GlobalClass.isLoggedIn = true;
            }
            // Re-queries btnConnect_getLabel and the group visibility callbacks, which all depend
            // on the login flag.
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Update the active cell with the value of the button press
        /// The layer formulas are stored in strings of the format "=Stratosphere<Type>("<project ID>", "<layer ID>")"
        /// </summary>
        public void btnLayerSelect_Click(IRibbonControl control)
        {
            // Dynamically generates menu, so need to pass away layer ID in 'tag'
            Globals.ThisAddIn.Application.ActiveCell.Formula = control.Tag;
            // The tag reaches this handler with its &quot; entities already decoded by the menu
            // XML parser, so it is a complete formula such as =StratosphereArea("p1", "l7").
            // Invalidating lets GetEnabled re-check the view buttons against the new cell formula.
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Ribbon call back, when new layer button is pressed
        /// </summary>
        public void btnLayerNew_Click(IRibbonControl control)
        {
            // The tag is "<type>;<projectId>" as built in mnuLayers_getContent. For example,
            // "Area;p1" gives tags[0]="Area" and tags[1]="p1", and NewLayer takes the project id
            // first.
            string[] tags = control.Tag.Split(";".ToCharArray());
            NewLayer(tags[1], tags[0]);
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Ribbon callback to when new project button is pressed
        /// </summary>
        public void btnNewProject_Click(IRibbonControl control)
        {
            // Opens the management form on its "newproject" page. ShowDialog blocks until the form
            // closes, and the ribbon is then invalidated so groups reflect any new project.
            var managementForm = new frmMain("newproject");
            managementForm.ShowDialog();
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Ribbon callback for when manage projects button is pressed
        /// </summary>
        public void btnSelectProjects_Click(IRibbonControl control)
        {
            // Same form opened on its "projects" page; the invalidate afterwards picks up any
            // change to the workbook's project list.
            var managementForm = new frmMain("projects");
            managementForm.ShowDialog();
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Renders menu when user tries to select a layer
        /// </summary>
        public string mnuLayers_getContent(IRibbonControl control)
        {
            // Read before the checks because Selection.Count decides whether the "Add New" label
            // is singular or plural.
            var selection = Globals.ThisAddIn.Application.Selection;
            var activeWorkbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            // An empty string is returned after the message, so the dynamic menu has no content.
            if (activeWorkbook == null)
            {
                MessageBox.Show("Stratosphere could not find an active workbook");
                return "";
            }

            if (activeWorkbook.Projects.Count == 0)
            {
                MessageBox.Show("Stratosphere could not find an active project");
                return "";
            }

            // The root element is written as text, so it must carry the customUI namespace itself.
            const string createProjectLayers = "<menu xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" >";
            var mnuTextBuilder = new StringBuilder(createProjectLayers);

            foreach (var p in activeWorkbook.Projects)
            {
                // The menu's own tag is used as the layer type: it becomes part of each button id,
                // the "Add New" label and the =Stratosphere<Type> formula name.
                string type = control.Tag;
                // A submenu per project is opened only when the workbook has several projects;
                // with one project the buttons sit directly in the root menu.
                if (activeWorkbook.Projects.Count > 1) // Only add sub-menu if in multiple project mode
                {
                    // The title is HTML-encoded because it goes into an XML attribute, where
                    // quotes, ampersands and angle brackets would break the markup.
                    mnuTextBuilder.AppendFormat(
                        "<menu id=\"project-{0}-{1}\" label=\"{2}\">",
                        type.ToLower(), 
                        p.Id, 
                        HttpUtility.HtmlEncode(p.Title)); 
                }

                // The Title menu gets no "Add New" button; all other types offer one.
                if (type != "Title") // Title is not available if new layer
                {
                    // NewLayer creates one layer per selected cell, so the label gets an "s" when
                    // more than one cell is selected. The tag "<type>;<projectId>" is split again
                    // in btnLayerNew_Click.
                    if (selection.Count == 1) // Check if there is only one cell currently selected
                    {
                        // Create button
                        mnuTextBuilder.AppendFormat(
                            "<button id=\"project-{1}-new-layer-{0}\" label=\"Add New {2}\" onAction=\"btnLayerNew_Click\" tag=\"{0};{1}\" />",
                            control.Tag,
                            p.Id,
                            type); 
                    }
                    else
                    {
                        // Create button
                        mnuTextBuilder.AppendFormat(
                            "<button id=\"project-{1}-new-layer-{0}\" label=\"Add New {2}s\" onAction=\"btnLayerNew_Click\" tag=\"{0};{1}\" />",
                            control.Tag,
                            p.Id,
                            type);
                    }
                }

                // Create menu separator
                mnuTextBuilder.AppendFormat("<menuSeparator id=\"project-new-layer-separator-{0}\" />", p.Id);

                // Add existing layer buttons
                foreach (var l in p.Layers)
                {
                    // A layer without a title cannot be given a label, so it is logged and left
                    // out of the menu.
                    if (l.Title == null)
                    {
                        GlobalClass.UpdateDebugLog(
                            "DEBUG INFO", 
                            "Layer title missing or null. Skipping for project " + p.Id);
                        continue;
                    }

                    // Quotes are written as &quot; because this text goes into an XML attribute.
                    // Once Office parses the menu, the tag becomes a ready formula, for example
                    // =StratosphereLength("p1", "l7").
                    var script = string.Format(
                        "=Stratosphere{0}(&quot;{1}&quot;, &quot;{2}&quot;)", 
                        control.Tag, 
                        p.Id, 
                        l.Id);

                    // The button id combines the type and the layer id; the tag carries the
                    // formula that btnLayerSelect_Click writes into the active cell.
                    mnuTextBuilder.AppendFormat(
                        "<button id=\"layer-{0}-{1}\" label=\"{2}\" onAction=\"btnLayerSelect_Click\" tag=\"{3}\" />",
                        type.ToLower(),
                        l.Id, 
                        HttpUtility.HtmlEncode(l.Title),
                        script);
                }

                // This condition must match the one that opened the submenu, or the returned XML
                // would have unbalanced menu elements.
                if (activeWorkbook.Projects.Count > 1)
                {
                    // Close submenu
                    mnuTextBuilder.Append("</menu>");
                }
            }
            // Closes the root menu opened with createProjectLayers.
            mnuTextBuilder.Append("</menu>");
            // The full generated XML is written to the debug log before it is returned to Office.
            GlobalClass.UpdateDebugLog("DEBUG INFO", mnuTextBuilder.ToString());
            return mnuTextBuilder.ToString();
        }


        /// <summary>
        /// Ribbon callback for when the stratosphere settings button is pressed
        /// </summary>
        public void btnSettings_Click(IRibbonControl control)
        {
            // Opens the settings page modally; no invalidate follows.
            var settingsForm = new frmMain("settings");
            settingsForm.ShowDialog();
        }

        /// <summary>
        /// Render Ribbon according to button context
        /// </summary>

        public bool btnSettings_getEnabled(IRibbonControl control)
        {
            // Settings are enabled only when signed in and when the current workbook id resolves
            // to a tracked workbook.
            if (!GlobalClass.IsLoggedIn()) { return false; }
            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            return workbook != null;
        }

        /// <summary>
        /// Returns false for every control, so this callback keeps the sign-in button hidden.
        /// </summary>
        public bool btnConnect_getVisible(IRibbonControl control)
        {
            return false;
        }

        /// <summary>
        /// Ribbon callback deciding whether the projects group is visible
        /// </summary>
        public bool grpProjects_getVisible(IRibbonControl control)
        {
            // Projects group visibility uses the same test as btnSettings_getEnabled: signed in
            // and a current workbook found.
            if (!GlobalClass.IsLoggedIn()) { return false; }
            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            return workbook != null;
        }

        /// <summary>
        /// Maps control ids to 32x32 image resources; ids not listed get null. Several view and
        /// context-menu ids share the same image.
        /// </summary>
        public System.Drawing.Bitmap getImage(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "btnConnect":
                    return Properties.Resources.login_32x32;
                case "btnSettings":
                    return Properties.Resources.settings_32x32;
                case "btnNewProject":
                    return Properties.Resources.new_32x32;
                case "btnSelectProjects":
                    return Properties.Resources.folder_32x32;
                case "btnRefreshProjects":
                    return Properties.Resources.refresh_32x32;
                case "btnViewProject":
                    return Properties.Resources.view_32x32;
                case "mnuTitle":
                    return Properties.Resources.text_32x32;
                case "mnuArea":
                    return Properties.Resources.area_32x32;
                case "mnuLength":
                    return Properties.Resources.length_32x32;
                case "mnuCount":
                    return Properties.Resources.count_32x32;
                case "btnViewLayer":
                    return Properties.Resources.view_32x32;
                case "stratosphereMenu":
                case "viewProjectButton":
                case "viewLayerButton":
                    return Properties.Resources.logo_32x32;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Layers group needs a signed-in user and a current workbook with at least one project;
        /// the last two checks match isProjectOpen.
        /// </summary>
        public bool grpLayers_getVisible(IRibbonControl control)
        {
            if (!GlobalClass.IsLoggedIn()) { return false; }
            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            if (workbook == null) { return false; }
            if (workbook.Projects.Count == 0) { return false; }
            return true;
        }

        public string btnConnect_getLabel(IRibbonControl control)
        {
            return GlobalClass.IsLoggedIn() ? "Sign Out" : "Sign In";
        }

        /// <summary>
        /// Ribbon callback to assign enabled buttons to relevant button when button is enabled
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            // Switches on the control tag, not the id. The view buttons are enabled when the
            // active cell formula contains "=Stratosphere", which is a looser test than the regex
            // in MatchStratosphereFormula. With no active cell, the ?. and ?? operators yield
            // false.
            switch (control.Tag)
            {
                case "btnViewProject":
                case "btnViewLayer":
                    return Globals.ThisAddIn.Application.ActiveCell?.Formula.Contains("=Stratosphere") ?? false;
            }

            return false;
        }
        public bool btnManageProjects_getEnabled(IRibbonControl control)
        {
            // Enabled as soon as any workbook is tracked, whether or not anyone is signed in.
            return GlobalClass.activeWorkbooks.Count > 0;
        }

        /// <summary>
        /// True only when the current workbook is found and holds at least one project.
        /// </summary>
        private bool isProjectOpen()
        {
            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            if (workbook == null) { return false; }
            if (workbook.Projects.Count == 0) { return false; }
            return true;
        }

        public bool btnRefreshProjects_getEnabled(IRibbonControl control)
        {
            return isProjectOpen();
        }

        public void btnRefreshProjects_Click(IRibbonControl control)
        {
            // Replaces each project's cached layer list with a fresh one from the REST client.
            // CalculateFull then recalculates every formula so Stratosphere functions read the new
            // data, and Invalidate rebuilds the menus.
            var workbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            if (workbook == null) { return; }

            foreach (var p in workbook.Projects)
            {
                p.Layers = GlobalClass.GetRestClient().GetLayers(p.Id);
            }

            Globals.ThisAddIn.Application.CalculateFull();
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Runs a cheap substring test first, then the regex; returns null if the text is absent or
        /// the pattern fails. A successful match always has four groups: the whole match plus the
        /// three captures.
        /// </summary>
        private Match MatchStratosphereFormula()
        {
            string formula = Globals.ThisAddIn.Application.ActiveCell.Formula;
            if (!formula.Contains("=Stratosphere")) { return null; }
            var formulaMatch = StratosphereFormulaRegex.Match(formula);
            return formulaMatch.Success && formulaMatch.Groups.Count == 4 ? formulaMatch : null;
        }

        public void btnViewLayer_Click(IRibbonControl control)
        {
            var matches = MatchStratosphereFormula();
            if (matches == null) { return; }
            // Opens the default browser at baseUrl with the stored web token as the query string
            // and a hash route built from the captures. For example, p1 and l7 give
            // ...#project/p1/layer/l7.
            System.Diagnostics.Process.Start($"{baseUrl}?{Properties.Settings.Default.ApiJsonWebToken}#project/{matches.Groups[2]}/layer/{matches.Groups[3]}");
        }

        public void btnViewProject_Click(IRibbonControl control)
        {
            var matches = MatchStratosphereFormula();
            if (matches == null) { return; }
            // Same as btnViewLayer_Click but the route stops at the project id taken from group 2.
            System.Diagnostics.Process.Start($"{baseUrl}?{Properties.Settings.Default.ApiJsonWebToken}#project/{matches.Groups[2]}");
        }

        /// <summary>
        /// Hides all context-menu items when signed out. Otherwise the root menu is always shown,
        /// and the view buttons appear only when the active cell formula fully matches the regex.
        /// </summary>
        public bool ContextMenuItemIsVisible(IRibbonControl control)
        {
            if (!GlobalClass.IsLoggedIn()) return false;

            switch (control.Tag)
            {
                case "stratosphereContextMenu":
                    return true;
                case "viewProjectButton":
                case "viewLayerButton":
                    return this.MatchStratosphereFormula() != null;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The root context menu is enabled only when signed in; the view buttons are always
        /// enabled because ContextMenuItemIsVisible already filters them.
        /// </summary>
        public bool ContextMenuGetEnabled(IRibbonControl control)
        {
            switch (control.Tag)
            {
                case "stratosphereContextMenu":
                    return GlobalClass.IsLoggedIn();

                case "viewProjectButton":
                case "viewLayerButton":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Single onAction handler for every button CreateRibbonItem builds; it dispatches on the
        /// tag. A null control or a blank tag throws before the try block, so no invalidate happens
        /// in that case.
        /// </summary>
        public void ContextMenuGetAction(IRibbonControl control)
        {
            // Contracts
            if (control == null || string.IsNullOrWhiteSpace(control.Tag))
                throw new ArgumentNullException("control tag not set in ContextMenuGetAction");

            // The finally block invalidates the ribbon even when a form, NewLayer or Process.Start
            // throws.
            try
            {
                switch (control.Tag)
                {
                    case "selectProjectsButton":
                        {
                            var managementForm = new frmMain("projects");
                            managementForm.ShowDialog();
                        }
                        break;

                    case "addNewProjectButton":
                        {
                            var managementForm = new frmMain("newproject");
                            managementForm.ShowDialog();
                        }
                        break;

                    case "viewProjectButton":
                        {
                            // View Project button is only shown when the cell includes a stratosphere area formula
                            var matches = this.MatchStratosphereFormula();
                            if (matches != null)
                            {
                                // Unlike btnViewProject_Click, this URL carries no token query
                                // string and inserts "/" before the hash route.
                                System.Diagnostics.Process.Start($"{baseUrl}/#project/{matches.Groups[2]}");
                            }
                        }
                        break;

                    case "viewLayerButton":
                        {
                            // View Layer button is only shown when the cell includes a stratosphere area formula
                            var matches = this.MatchStratosphereFormula();
                            if (matches != null)
                            {
                                // The project id comes from group 2 and the layer id from group 3
                                // of the active cell formula.
                                System.Diagnostics.Process.Start($"{baseUrl}/#project/{matches.Groups[2]}/layer/{matches.Groups[3]}");
                            }
                        }
                        break;

                    default:
                        // Handle inserting stuff in the selected cell
                        if (control.Tag.StartsWith(ProjectMenuAreaButtonTagPrefix, StringComparison.InvariantCulture))
                        {
                            NewLayer(
                                control.Tag.Replace(ProjectMenuAreaButtonTagPrefix, ""),
                                "Area");
                        }
                        else if (control.Tag.StartsWith(ProjectMenuLengthButtonTagPrefix, StringComparison.InvariantCulture))
                        {
                            NewLayer(
                                control.Tag.Replace(ProjectMenuLengthButtonTagPrefix, ""),
                                "Length");
                        }
                        else if (control.Tag.StartsWith(ProjectMenuCountButtonTagPrefix, StringComparison.InvariantCulture))
                        {
                            NewLayer(
                                control.Tag.Replace(ProjectMenuCountButtonTagPrefix, ""),
                                "Count");
                        }
                        else if (control.Tag.StartsWith(LayerMenuStratosphereFormulaButtonTagPrefix, StringComparison.InvariantCulture))
                        {
                            // A tag built by AddProjectMenuItems, such as
                            // "insertStratosphereFormula-Area-p1-l7", splits into the prefix,
                            // Area, p1 and l7, and produces =StratosphereArea("p1", "l7").
                            var tagSplitContents = control.Tag.Split('-');
                            Globals.ThisAddIn.Application.ActiveCell.Formula =
                                "=Stratosphere" + tagSplitContents[1] + "(\"" + tagSplitContents[2] + "\", \"" + tagSplitContents[3] + "\")";
                        }
                        break;
                }
            }
            finally
            {
                Ribbon.Invalidate();
            }
        }

        /// <summary>
        /// The tag doubles as the XML id, so tags must be unique within one menu. Separators get
        /// only id and tag, menus also get a label, and buttons also get onAction pointing at
        /// ContextMenuGetAction. SetAttributeValue with a null label removes the attribute instead
        /// of writing an empty one.
        /// </summary>
        private XElement CreateRibbonItem(
            string itemType,
            string label,
            string tag)
        {
            var item = new XElement(
                this.xmlNamespace + itemType,
                new XAttribute("id", tag),
                new XAttribute("tag", tag));

            // As menu separators have no further settings, bail at this point
            if (itemType == "menuSeparator")
                return item;

            item.SetAttributeValue("label", label);

            // As menus have no actions, we can bail now
            if (itemType == "menu")
                return item;

            item.SetAttributeValue("onAction", "ContextMenuGetAction");

            return item;
        }

        /// <summary>
        /// Always starts with "Select Projects", "Add New Project" and a separator. With one
        /// project its items are added inline and the method returns early; otherwise each project
        /// gets a submenu tagged "projectMenu_&lt;id&gt;". With zero projects only the fixed items
        /// are returned.
        /// </summary>
        public string ContextMenuGetContent(IRibbonControl control)
        {
            var selection = Globals.ThisAddIn.Application.Selection;
            var activeWorkbook = GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);
            if (activeWorkbook == null)
            {
                MessageBox.Show("Stratosphere could not find an active workbook");
                return "";
            }

            var contextMenu = new XElement(this.xmlNamespace + "menu");

            contextMenu.Add(
                this.CreateRibbonItem(
                    "button",
                    "Select Projects",
                    "selectProjectsButton"));
            contextMenu.Add(
                this.CreateRibbonItem(
                    "button",
                    "Add New Project",
                    "addNewProjectButton"));
            contextMenu.Add(
                this.CreateRibbonItem(
                    "menuSeparator",
                    null,
                    "mainContextMenuSeparator"));

            // The early return keeps the single-project case flat, like the ribbon layers menu.
            if (activeWorkbook.Projects.Count == 1)
            {
                this.AddProjectMenuItems(
                    contextMenu,
                    activeWorkbook.Projects.First(),
                    selection.Count);

                return contextMenu.ToString();
            }

            foreach (var p in activeWorkbook.Projects)
            {
                var menuItem = this.CreateRibbonItem(
                    "menu",
                    p.Title,
                    "projectMenu_" + p.Id);

                this.AddProjectMenuItems(menuItem, p, selection.Count);

                contextMenu.Add(menuItem);
            }

            return contextMenu.ToString();
        }

        /// <summary>
        /// Adds three "Add New" buttons whose tags hold a type prefix plus the project id,
        /// pluralised when more than one cell is selected. After a separator, one submenu per layer
        /// follows, each with four buttons that insert a Title, Area, Length or Count formula for
        /// that layer.
        /// </summary>
        private void AddProjectMenuItems(XElement parentMenu, Project project, int cellCount)
        {
            parentMenu.Add(
                this.CreateRibbonItem(
                    "button",
                    "Add New Area" + (cellCount > 1 ? "s" : ""),
                    ProjectMenuAreaButtonTagPrefix + project.Id));

            parentMenu.Add(
                this.CreateRibbonItem(
                    "button",
                    "Add New Length" + (cellCount > 1 ? "s" : ""),
                    ProjectMenuLengthButtonTagPrefix + project.Id));

            parentMenu.Add(
                this.CreateRibbonItem(
                    "button",
                    "Add New Count" + (cellCount > 1 ? "s" : ""),
                    ProjectMenuCountButtonTagPrefix + project.Id));

            parentMenu.Add(
                this.CreateRibbonItem(
                    "menuSeparator",
                    null,
                    "projectMenuSeparator" + project.Id));

            foreach (var l in project.Layers)
            {
                var layerMenu = this.CreateRibbonItem(
                    "menu",
                    l.Title,
                    "layerMenu_" + l.Id);

                // This local function captures layerMenu and l from the current loop pass, so each
                // button's tag holds that layer's id. For example, title "Count", project p1 and
                // layer l7 give "insertStratosphereFormula-Count-p1-l7".
                void AddFormulaButton(string title)
                {
                    layerMenu.Add(
                        this.CreateRibbonItem(
                            "button",
                            title,
                            LayerMenuStratosphereFormulaButtonTagPrefix + "-" + title + "-" + project.Id + "-" + l.Id));
                }

                AddFormulaButton("Title");

                AddFormulaButton("Area");

                AddFormulaButton("Length");

                AddFormulaButton("Count");

                parentMenu.Add(layerMenu);
            }
        }

        /// <summary>
        /// Create a new layer, named from the preset, for each selected cell and put its formula into that cell
        /// </summary>
        public void NewLayer(string projectId, string type)
        {
            // Every cell of the selection gets its own new layer and formula, in the order that
            // Range.Cells enumerates them.
            Range selection = Globals.ThisAddIn.Application.Selection;
            var project = GlobalClass.FindProject(GlobalClass.currentWorkbookId, projectId);
            if (project == null)
            {
                MessageBox.Show("Stratosphere could not find an active project");
                return;
            }

            var restClient = GlobalClass.GetRestClient();
            // The title is computed once from settings and then only moves forward. Each cell
            // starts from the last title used and advances past any title FindLayerByTitle reports
            // as taken. For example, with preset "A" and layers A and B existing, the first cell
            // gets C.
            var title = FirstLayerTitle();

            foreach (Range cell in selection.Cells)
            {
                while (GlobalClass.FindLayerByTitle(GlobalClass.currentWorkbookId, projectId, title) != null)
                {
                    title = NextLayerTitle(title);
                }

                var layer = restClient.NewLayer(projectId, title);
                // A failed create stops the loop; cells already handled keep their new formulas.
                if (layer?.Id == null)
                {
                    MessageBox.Show("Error adding layer to Stratosphere");
                    return;
                }

                layer.ProjectId = projectId;
                // The layer is added to the cached project list only if FindLayer does not already
                // know its id, so it is never listed twice.
                if (GlobalClass.FindLayer(GlobalClass.currentWorkbookId, projectId, layer.Id) == null)
                {
                    project.Layers.Add(layer);
                }

                // Writes the same formula shape that StratosphereFormulaRegex parses, for example
                // =StratosphereArea("p1", "l9").
                cell.Formula = $"=Stratosphere{type}(\"{projectId}\", \"{layer.Id}\")";
            }
        }

        /// <summary>
        /// Layer name preset: 0 = letters (A, B, ... Z, AA, ...), 1 = numbers, starting at the preset value
        /// </summary>
        private static string FirstLayerTitle()
        {
            // Preset type 1 means numbers: the preset is parsed, with "1" used if it is not an
            // integer. Any other type means letters: a non-empty, all-letter preset is upper-cased
            // (so "b" becomes "B"), and anything else falls back to "A".
            string preset = Properties.Settings.Default.LayerNamePresetValue;
            if (Properties.Settings.Default.LayerNamePresetType == 1)
            {
                return int.TryParse(preset, out int number) ? number.ToString() : "1";
            }

            return preset.Length > 0 && preset.All(char.IsLetter) ? preset.ToUpper() : "A";
        }

        /// <summary>
        /// Numeric titles increase by one. Letter titles count like spreadsheet columns: "C"
        /// becomes "D", "AZ" becomes "BA", and "ZZ" becomes "AAA".
        /// </summary>
        private static string NextLayerTitle(string title)
        {
            if (Properties.Settings.Default.LayerNamePresetType == 1)
            {
                return (int.Parse(title) + 1).ToString();
            }

            char[] letters = title.ToCharArray();
            int i = letters.Length - 1;
            // Each trailing 'Z' turns into 'A' while the carry moves left to the next letter.
            for (; i >= 0 && letters[i] == 'Z'; i--)
            {
                letters[i] = 'A';
            }

            // Every letter was 'Z', so the carry spills out and a new leading 'A' lengthens the
            // title.
            if (i < 0)
            {
                return "A" + new string(letters);
            }

            // Increments the first letter that was not 'Z'; the letters to its right have already
            // been reset to 'A'.
            letters[i]++;
            return new string(letters);
        }

        public string GetCustomUI(string ribbonId)
        {
            // Returns the same embedded XML whatever ribbon id Office passes in.
            return GetResourceText("Stratosphere.CustomUI.xml");
        }

        /// <summary>
        /// Finds the manifest resource by a case-insensitive name comparison and reads it as text;
        /// returns null when no name matches. The using block disposes the reader and its stream.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (System.IO.StreamReader resourceReader = new
                            System.IO.StreamReader(asm.GetManifestResourceStream(
                               resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
    }
}
