/*
 * Provides the main window for editing microscope configurations: it connects to the configuration
 * server, loads the component catalogue, the user components and the stored configurations, and
 * shows them as a tree with a property page for each node. Startup runs in two stages.
 * InitMTBConnection runs on a pool thread and fetches the server documents, then queues
 * ReadConfiguration onto the UI thread, which rebuilds the tree from the configuration XML. Each
 * tree node's Tag holds a PropBase page bound to one element of XmlConfiguration. InsertNode,
 * ReplaceNode and DeleteTreeNode change the XML and the tree together, and saveConfiguration asks
 * every page to write back before sending the document to the server. Server change notifications
 * and a one-shot XML change flag decide when the tree is reloaded and whether closing asks to
 * save.
 */
namespace ZENLELIO.MTB.Config
{
	using System;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.IO;
	using System.Text;
	using System.Configuration;
	using System.Threading;
	using System.Xml;
	using System.Xml.XPath;

	using ZENLELIO.MTB.Api;

	/// <summary>
	/// The form owns one XML document with all configurations and a navigator over the component
	/// catalogue. Most methods read those two shared objects, so InitMTBConnection and
	/// ReadConfiguration must have run before any tree or list handler does useful work.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Winform designer code
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.TreeView configTree;
		private System.Windows.Forms.ListView compList;
		private System.Windows.Forms.Button addComp;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusBarPanel statusBarAction;
		private System.Windows.Forms.StatusBarPanel statusBarConnection;
		private ZENLELIO.MTB.Config.MTBConfigCanServerCache m_MTBConfigCanServerCache;
		private ZENLELIO.MTB.Config.MTBConfigStatusBar m_MTBConfigStatusBar;
		/// <summary>
		/// Signalled at the end of each successful ReadConfiguration, after the tree, property page
		/// and buttons are ready.
		/// </summary>
		private System.Threading.AutoResetEvent m_LoadFinished;
		/// <summary>
		/// Foreground colours for tree roots: the active configuration and its subtree are drawn in
		/// the first colour, every other configuration in the second, applied recursively by
		/// SetConfigTreeForeColor.
		/// </summary>
		private Color ActiveConfigForeColor = Color.Black;
		private Color ConfigForeColor  = Color.Gray;
		private ZENLELIO.MTB.Config.MTBConfigResource m_Resource;

		private ZENLELIO.MTB.Api.MTBConnection m_MTBConnection = null;
		private string m_ClientID = "";

		private ZENLELIO.MTB.Api.MTBConfigurationEventSink configurationEvents;

		/// <summary>
		/// Server-side configuration interface obtained at login. It supplies the catalogue, the
		/// user components and the configuration XML, and it receives the writes from saving,
		/// importing and component updates.
		/// </summary>
		public ZENLELIO.MTB.Api.IMTBConfiguration m_MTBConfiguration = null;
		private System.Windows.Forms.MenuItem about;
		/// <summary>
		/// The live configuration document. Its MTBConfigurations root holds an ActiveConfiguration
		/// element with the active name and one MTBConfiguration element per configuration root in
		/// the tree.
		/// </summary>
		private System.Xml.XmlDocument XmlConfiguration;
		private System.Windows.Forms.ContextMenu contextMenu_configTree;

		/// <summary>
		/// User-defined components read from the server. Its first child is handed to every
		/// property page, and export and import copy nodes between it and the files.
		/// </summary>
		private System.Xml.XmlDocument XmlUserComponents;
		private System.Windows.Forms.MenuItem fileSaveConfiguration;
		private System.Windows.Forms.MenuItem fileExit;
		private System.Windows.Forms.MenuItem setConfigurationActive;
		private System.Windows.Forms.MenuItem fileNewConfiguration;
		private System.Windows.Forms.MenuItem newConfiguration;
		private System.Windows.Forms.MenuItem deleteNode;

		/// <summary>
		/// Navigator over the component catalogue after plug-in insertions and light-path clones
		/// have been merged in. LoadMTBComponents replaces it, so callers must not keep an older
		/// navigator across a reload.
		/// </summary>
		public XPathNavigator XMTBComponents;

		private System.Windows.Forms.MenuItem optionsSetConfigurationActive;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuOptions;
		private System.Windows.Forms.MenuItem menuQuestionmark;
		private System.Windows.Forms.MenuItem menuItemDebugOnly;
		private System.Windows.Forms.MenuItem menuItemCheckNameResources;
		/// <summary>
		/// Expanded and selected state of every tree node, recorded by Apply and used by the next
		/// ReadConfiguration. It is set back to null once used, so one save restores the state only
		/// once.
		/// </summary>
		private Queue m_ConfigTreeSettings = null;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.MenuItem exportConfiguration;
		private System.Windows.Forms.MenuItem ImportConfiguration;
		private System.Windows.Forms.MenuItem FileExportConfiguration;
		private System.Windows.Forms.MenuItem FileImportConfiguration;
		private EV.Windows.Forms.ListViewSortManager m_sortMgr;
		private System.Windows.Forms.MenuItem optionsUserReflectors;
		/// <summary>
		/// Cached image indices for active and inactive configuration roots. A value of -1 means
		/// the icon has not been looked up yet; the properties below resolve them on first use.
		/// </summary>
		private int m_ActiveConfigurationImageIndex = -1;
		private int m_ConfigurationImageIndex = -1;
		private System.Windows.Forms.MenuItem WriteConfigurationToHardware;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.MenuItem fileDeleteConfiguration;
		/// <summary>
		/// True once any node of XmlConfiguration has changed since the last reset. Closing the
		/// form asks whether to save only while this is set.
		/// </summary>
		private bool m_XmlConfigurationHasChanged;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.MenuItem Help;
		private System.Windows.Forms.MenuItem AutoConfig;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem fileUpdateConfiguration;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItemCheckConfiguration;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem fileUpdateComponentsLists;
		private System.Windows.Forms.MenuItem menuItemCheckAutoConfig;
		private System.Windows.Forms.Panel panel1;
		private PropBase propertyPage;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.MenuItem OptionsUserAuroxFilterSet;
		private System.Windows.Forms.MenuItem optionsEditAOTFData;
		private System.Windows.Forms.MenuItem menuItemCheckLightPath;
		private System.Windows.Forms.MenuItem optionsUserDualCameraSplitter;
		private System.Windows.Forms.MenuItem optionsUserPiezoFocus;
		private System.Windows.Forms.MenuItem OptionsUserExcEmFilters;
		private System.Windows.Forms.MenuItem optionsUserGreyFilter;
		private System.Windows.Forms.MenuItem menuItemCheckConfigurationLightPath;
		private System.Windows.Forms.CheckBox checkBoxFilter;
		private System.Windows.Forms.TextBox textBoxFilter;
		private System.Windows.Forms.MenuItem OptionsUserSpectralInfluencers;
		private System.Windows.Forms.MenuItem menuItemCheckMTBIds;
		/// <summary>
		/// Unfiltered items of the component list for the current parent types. The text filter
		/// rebuilds the visible list from this, and clearing the filter restores it.
		/// </summary>
		private List<ListViewItem> m_lvis = new List<ListViewItem>();
		private System.Windows.Forms.MenuItem menuItemCheckGetConfigurationNames;
		#endregion Winform designer code



		/// <summary>
		/// The setup steps run in a fixed order because later steps read what earlier ones set: the
		/// UI culture first, then the designer controls, then the helpers that wrap those controls.
		/// </summary>
		public MainForm()
		{
			// Starts unsignalled; ReadConfiguration sets it after each complete load.
			m_LoadFinished = new AutoResetEvent(false);
			// no error messages are necessary if the connection cannot be inited from the other thread
			Control.CheckForIllegalCrossThreadCalls = false;
			//
			// Required for Windows Form Designer support
			//
			m_ActiveConfigurationImageIndex = -1;
			m_ConfigurationImageIndex = -1;

			// Created before the culture is read so that SetCultureInfo below can pass the
			// configured culture to it.
			m_Resource = new MTBConfigResource();

			// An optional culture setting in the application config overrides the system UI
			// culture. It must be applied before InitializeComponent, because
			// ComponentResourceManager picks localized texts from the current UI culture.
			string culture = ConfigurationManager.AppSettings["culture"];
            if (culture != null && culture.Length > 0)
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
                m_Resource.SetCultureInfo(culture);
            }

			// Builds all designer controls; every field used below that refers to a control is
			// null before this call.
			InitializeComponent();

			// Installs click-to-sort on the component list with a text comparer for its single
			// default column; UpdateComponentList swaps the comparers when it changes the column
			// layout.
			m_sortMgr = new EV.Windows.Forms.ListViewSortManager(this.compList,
				new Type[] { typeof (EV.Windows.Forms.ListViewTextSort) });

			// One delegate instance is kept so that InitMTBConnection and OnConfigChangedEvent can
			// both queue the same ReadConfiguration call onto the UI thread.
			readConfiguration = new EventHandler(this.ReadConfiguration);

			// Binds the status bar helper to the two panels; the static ShowAction calls elsewhere
			// write into these panels.
			m_MTBConfigStatusBar = new MTBConfigStatusBar();
			m_MTBConfigStatusBar.Init(statusBarAction, statusBarConnection);

			m_ConfigTreeSettings = null;

			// The product version is appended to the window title, so title text and version
			// strings stay in step.
			this.Text += " " + Application.ProductVersion;
			ShowDebugOnlyMenu();
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are removed from builds
		/// without DEBUG, so the debug menu keeps whatever visibility the designer resources give
		/// it.
		/// </summary>
		[Conditional("DEBUG")]
		void ShowDebugOnlyMenu()
		{
			this.menuItemDebugOnly.Visible = true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Read-only access to the server connection made in InitMTBConnection; it stays null until
		/// that thread has logged in.
		/// </summary>
		public MTBConnection MTBConnection
		{
			get
			{
				return m_MTBConnection;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.fileNewConfiguration = new System.Windows.Forms.MenuItem();
			this.fileSaveConfiguration = new System.Windows.Forms.MenuItem();
			this.FileExportConfiguration = new System.Windows.Forms.MenuItem();
			this.FileImportConfiguration = new System.Windows.Forms.MenuItem();
			this.fileDeleteConfiguration = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.fileUpdateConfiguration = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.fileUpdateComponentsLists = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.fileExit = new System.Windows.Forms.MenuItem();
			this.menuOptions = new System.Windows.Forms.MenuItem();
			this.optionsSetConfigurationActive = new System.Windows.Forms.MenuItem();
			this.optionsUserReflectors = new System.Windows.Forms.MenuItem();
			this.OptionsUserExcEmFilters = new System.Windows.Forms.MenuItem();
			this.OptionsUserSpectralInfluencers = new System.Windows.Forms.MenuItem();
			this.optionsUserDualCameraSplitter = new System.Windows.Forms.MenuItem();
			this.optionsUserGreyFilter = new System.Windows.Forms.MenuItem();
			this.OptionsUserAuroxFilterSet = new System.Windows.Forms.MenuItem();
			this.optionsUserPiezoFocus = new System.Windows.Forms.MenuItem();
			this.optionsEditAOTFData = new System.Windows.Forms.MenuItem();
			this.menuQuestionmark = new System.Windows.Forms.MenuItem();
			this.Help = new System.Windows.Forms.MenuItem();
			this.about = new System.Windows.Forms.MenuItem();
			this.menuItemDebugOnly = new System.Windows.Forms.MenuItem();
			this.menuItemCheckNameResources = new System.Windows.Forms.MenuItem();
			this.menuItemCheckConfiguration = new System.Windows.Forms.MenuItem();
			this.menuItemCheckAutoConfig = new System.Windows.Forms.MenuItem();
			this.menuItemCheckLightPath = new System.Windows.Forms.MenuItem();
			this.menuItemCheckConfigurationLightPath = new System.Windows.Forms.MenuItem();
			this.menuItemCheckMTBIds = new System.Windows.Forms.MenuItem();
			this.menuItemCheckGetConfigurationNames = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarConnection = new System.Windows.Forms.StatusBarPanel();
			this.statusBarAction = new System.Windows.Forms.StatusBarPanel();
			this.configTree = new System.Windows.Forms.TreeView();
			this.contextMenu_configTree = new System.Windows.Forms.ContextMenu();
			this.newConfiguration = new System.Windows.Forms.MenuItem();
			this.setConfigurationActive = new System.Windows.Forms.MenuItem();
			this.exportConfiguration = new System.Windows.Forms.MenuItem();
			this.ImportConfiguration = new System.Windows.Forms.MenuItem();
			this.deleteNode = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.AutoConfig = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.WriteConfigurationToHardware = new System.Windows.Forms.MenuItem();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.compList = new System.Windows.Forms.ListView();
			this.addComp = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.propertyPage = new ZENLELIO.MTB.Config.PropBase();
			this.applyButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.checkBoxFilter = new System.Windows.Forms.CheckBox();
			this.textBoxFilter = new System.Windows.Forms.TextBox();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.statusBarConnection)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarAction)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFile,
																					 this.menuOptions,
																					 this.menuQuestionmark,
																					 this.menuItemDebugOnly});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.fileNewConfiguration,
																					 this.fileSaveConfiguration,
																					 this.FileExportConfiguration,
																					 this.FileImportConfiguration,
																					 this.fileDeleteConfiguration,
																					 this.menuItem3,
																					 this.fileUpdateConfiguration,
																					 this.menuItem4,
																					 this.fileUpdateComponentsLists,
																					 this.menuItem5,
																					 this.fileExit});
			resources.ApplyResources(this.menuFile, "menuFile");
			this.menuFile.Popup += new System.EventHandler(this.menuFile_Popup);
			// 
			// fileNewConfiguration
			// 
			this.fileNewConfiguration.Index = 0;
			resources.ApplyResources(this.fileNewConfiguration, "fileNewConfiguration");
			this.fileNewConfiguration.Click += new System.EventHandler(this.newConfiguration_Click);
			// 
			// fileSaveConfiguration
			// 
			this.fileSaveConfiguration.Index = 1;
			resources.ApplyResources(this.fileSaveConfiguration, "fileSaveConfiguration");
			this.fileSaveConfiguration.Click += new System.EventHandler(this.saveConfiguration_Click);
			// 
			// FileExportConfiguration
			// 
			this.FileExportConfiguration.Index = 2;
			resources.ApplyResources(this.FileExportConfiguration, "FileExportConfiguration");
			this.FileExportConfiguration.Click += new System.EventHandler(this.exportConfiguration_Click);
			// 
			// FileImportConfiguration
			// 
			this.FileImportConfiguration.Index = 3;
			resources.ApplyResources(this.FileImportConfiguration, "FileImportConfiguration");
			this.FileImportConfiguration.Click += new System.EventHandler(this.importConfiguration_Click);
			// 
			// fileDeleteConfiguration
			// 
			this.fileDeleteConfiguration.Index = 4;
			resources.ApplyResources(this.fileDeleteConfiguration, "fileDeleteConfiguration");
			this.fileDeleteConfiguration.Click += new System.EventHandler(this.DeleteNode_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 5;
			resources.ApplyResources(this.menuItem3, "menuItem3");
			// 
			// fileUpdateConfiguration
			// 
			this.fileUpdateConfiguration.Index = 6;
			resources.ApplyResources(this.fileUpdateConfiguration, "fileUpdateConfiguration");
			this.fileUpdateConfiguration.Click += new System.EventHandler(this.AutoConfig_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 7;
			resources.ApplyResources(this.menuItem4, "menuItem4");
			// 
			// fileUpdateComponentsLists
			// 
			this.fileUpdateComponentsLists.Index = 8;
			resources.ApplyResources(this.fileUpdateComponentsLists, "fileUpdateComponentsLists");
			this.fileUpdateComponentsLists.Click += new System.EventHandler(this.fileUpdateComponentsLists_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 9;
			resources.ApplyResources(this.menuItem5, "menuItem5");
			// 
			// fileExit
			// 
			this.fileExit.Index = 10;
			resources.ApplyResources(this.fileExit, "fileExit");
			this.fileExit.Click += new System.EventHandler(this.exit_Click);
			// 
			// menuOptions
			// 
			this.menuOptions.Index = 1;
			this.menuOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.optionsSetConfigurationActive,
																						 this.optionsUserReflectors,
																						 this.OptionsUserExcEmFilters,
																						 this.OptionsUserSpectralInfluencers,
																						 this.optionsUserDualCameraSplitter,
																						 this.optionsUserGreyFilter,
																						 this.OptionsUserAuroxFilterSet,
																						 this.optionsUserPiezoFocus,
																						 this.optionsEditAOTFData});
			resources.ApplyResources(this.menuOptions, "menuOptions");
			this.menuOptions.Popup += new System.EventHandler(this.menuOptions_Popup);
			// 
			// optionsSetConfigurationActive
			// 
			this.optionsSetConfigurationActive.Index = 0;
			resources.ApplyResources(this.optionsSetConfigurationActive, "optionsSetConfigurationActive");
			this.optionsSetConfigurationActive.Click += new System.EventHandler(this.SetConfigurationActive_Click);
			// 
			// optionsUserReflectors
			// 
			this.optionsUserReflectors.Index = 1;
			resources.ApplyResources(this.optionsUserReflectors, "optionsUserReflectors");
			this.optionsUserReflectors.Click += new System.EventHandler(this.optionsUserReflectors_Click);
			// 
			// OptionsUserExcEmFilters
			// 
			this.OptionsUserExcEmFilters.Index = 2;
			resources.ApplyResources(this.OptionsUserExcEmFilters, "OptionsUserExcEmFilters");
			this.OptionsUserExcEmFilters.Click += new System.EventHandler(this.OptionsUserExcEmFilters_Click);
			// 
			// OptionsUserSpectralInfluencers
			// 
			this.OptionsUserSpectralInfluencers.Index = 3;
			resources.ApplyResources(this.OptionsUserSpectralInfluencers, "OptionsUserSpectralInfluencers");
			this.OptionsUserSpectralInfluencers.Click += new System.EventHandler(this.OptionsUserSpectralInfluencers_Click);
			// 
			// optionsUserDualCameraSplitter
			// 
			this.optionsUserDualCameraSplitter.Index = 4;
			resources.ApplyResources(this.optionsUserDualCameraSplitter, "optionsUserDualCameraSplitter");
			this.optionsUserDualCameraSplitter.Click += new System.EventHandler(this.optionsUserDualCameraSplitter_Click);
			// 
			// optionsUserGreyFilter
			// 
			this.optionsUserGreyFilter.Index = 5;
			resources.ApplyResources(this.optionsUserGreyFilter, "optionsUserGreyFilter");
			this.optionsUserGreyFilter.Click += new System.EventHandler(this.optionsUserGreyFilter_Click);
			// 
			// OptionsUserAuroxFilterSet
			// 
			this.OptionsUserAuroxFilterSet.Index = 6;
			this.OptionsUserAuroxFilterSet.MdiList = true;
			resources.ApplyResources(this.OptionsUserAuroxFilterSet, "OptionsUserAuroxFilterSet");
			this.OptionsUserAuroxFilterSet.Click += new System.EventHandler(this.OptionsUserAuroxFilterSet_Click);
			// 
			// optionsUserPiezoFocus
			// 
			this.optionsUserPiezoFocus.Index = 7;
			resources.ApplyResources(this.optionsUserPiezoFocus, "optionsUserPiezoFocus");
			this.optionsUserPiezoFocus.Click += new System.EventHandler(this.optionsUserPiezoFocus_Click);
			// 
			// optionsEditAOTFData
			// 
			this.optionsEditAOTFData.Index = 8;
			resources.ApplyResources(this.optionsEditAOTFData, "optionsEditAOTFData");
			this.optionsEditAOTFData.Click += new System.EventHandler(this.optionsEditAOTFData_Click);
			// 
			// menuQuestionmark
			// 
			this.menuQuestionmark.Index = 2;
			this.menuQuestionmark.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.Help,
																							 this.about});
			resources.ApplyResources(this.menuQuestionmark, "menuQuestionmark");
			// 
			// Help
			// 
			this.Help.Index = 0;
			resources.ApplyResources(this.Help, "Help");
			this.Help.Click += new System.EventHandler(this.Help_Click);
			// 
			// about
			// 
			this.about.Index = 1;
			resources.ApplyResources(this.about, "about");
			this.about.Click += new System.EventHandler(this.about_Click);
			// 
			// menuItemDebugOnly
			// 
			this.menuItemDebugOnly.Index = 3;
			this.menuItemDebugOnly.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.menuItemCheckNameResources,
																							  this.menuItemCheckConfiguration,
																							  this.menuItemCheckAutoConfig,
																							  this.menuItemCheckLightPath,
																							  this.menuItemCheckConfigurationLightPath,
																							  this.menuItemCheckMTBIds,
																							  this.menuItemCheckGetConfigurationNames});
			resources.ApplyResources(this.menuItemDebugOnly, "menuItemDebugOnly");
			// 
			// menuItemCheckNameResources
			// 
			this.menuItemCheckNameResources.Index = 0;
			resources.ApplyResources(this.menuItemCheckNameResources, "menuItemCheckNameResources");
			this.menuItemCheckNameResources.Click += new System.EventHandler(this.menuItemCheckNameResources_Click);
			// 
			// menuItemCheckConfiguration
			// 
			this.menuItemCheckConfiguration.Index = 1;
			resources.ApplyResources(this.menuItemCheckConfiguration, "menuItemCheckConfiguration");
			this.menuItemCheckConfiguration.Click += new System.EventHandler(this.menuItemCheckConfiguration_Click);
			// 
			// menuItemCheckAutoConfig
			// 
			this.menuItemCheckAutoConfig.Index = 2;
			resources.ApplyResources(this.menuItemCheckAutoConfig, "menuItemCheckAutoConfig");
			this.menuItemCheckAutoConfig.Click += new System.EventHandler(this.menuItemCheckAutoConfig_Click);
			// 
			// menuItemCheckLightPath
			// 
			this.menuItemCheckLightPath.Index = 3;
			resources.ApplyResources(this.menuItemCheckLightPath, "menuItemCheckLightPath");
			this.menuItemCheckLightPath.Click += new System.EventHandler(this.menuItemCheckLightPath_Click);
			// 
			// menuItemCheckConfigurationLightPath
			// 
			this.menuItemCheckConfigurationLightPath.Index = 4;
			resources.ApplyResources(this.menuItemCheckConfigurationLightPath, "menuItemCheckConfigurationLightPath");
			this.menuItemCheckConfigurationLightPath.Click += new System.EventHandler(this.menuItemCheckConfigurationLightPath_Click);
			// 
			// menuItemCheckMTBIds
			// 
			this.menuItemCheckMTBIds.Index = 5;
			resources.ApplyResources(this.menuItemCheckMTBIds, "menuItemCheckMTBIds");
			this.menuItemCheckMTBIds.Click += new System.EventHandler(this.menuItemCheckMTBIds_Click);
			// 
			// menuItemCheckGetConfigurationNames
			// 
			this.menuItemCheckGetConfigurationNames.Index = 6;
			resources.ApplyResources(this.menuItemCheckGetConfigurationNames, "menuItemCheckGetConfigurationNames");
			this.menuItemCheckGetConfigurationNames.Click += new System.EventHandler(this.menuItemCheckGetConfigurationNames_Click);
			// 
			// statusBar
			// 
			resources.ApplyResources(this.statusBar, "statusBar");
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarConnection,
																						 this.statusBarAction});
			this.helpProvider1.SetShowHelp(this.statusBar, ((bool)(resources.GetObject("statusBar.ShowHelp"))));
			this.statusBar.ShowPanels = true;
			this.statusBar.SizingGrip = false;
			// 
			// statusBarConnection
			// 
			resources.ApplyResources(this.statusBarConnection, "statusBarConnection");
			// 
			// statusBarAction
			// 
			this.statusBarAction.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			resources.ApplyResources(this.statusBarAction, "statusBarAction");
			// 
			// configTree
			// 
			this.configTree.AllowDrop = true;
			resources.ApplyResources(this.configTree, "configTree");
			this.configTree.ContextMenu = this.contextMenu_configTree;
			this.helpProvider1.SetHelpKeyword(this.configTree, resources.GetString("configTree.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.configTree, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("configTree.HelpNavigator"))));
			this.helpProvider1.SetHelpString(this.configTree, resources.GetString("configTree.HelpString"));
			this.configTree.HideSelection = false;
			this.configTree.ImageList = this.imageList;
			this.configTree.ItemHeight = 16;
			this.configTree.Name = "configTree";
			this.helpProvider1.SetShowHelp(this.configTree, ((bool)(resources.GetObject("configTree.ShowHelp"))));
			this.configTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.configTree_AfterSelect);
			this.configTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.configTree_DragDrop);
			this.configTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.configTree_DragEnter);
			this.configTree.DragOver += new System.Windows.Forms.DragEventHandler(this.configTree_DragOver);
			this.configTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.configTree_KeyDown);
			this.configTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.configTree_MouseDown);
			// 
			// contextMenu_configTree
			// 
			this.contextMenu_configTree.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									this.newConfiguration,
																									this.setConfigurationActive,
																									this.exportConfiguration,
																									this.ImportConfiguration,
																									this.deleteNode,
																									this.menuItem1,
																									this.AutoConfig,
																									this.menuItem2,
																									this.WriteConfigurationToHardware});
			this.contextMenu_configTree.Popup += new System.EventHandler(this.contextMenu_configTree_Popup);
			// 
			// newConfiguration
			// 
			this.newConfiguration.Index = 0;
			resources.ApplyResources(this.newConfiguration, "newConfiguration");
			this.newConfiguration.Click += new System.EventHandler(this.newConfiguration_Click);
			// 
			// setConfigurationActive
			// 
			this.setConfigurationActive.Index = 1;
			resources.ApplyResources(this.setConfigurationActive, "setConfigurationActive");
			this.setConfigurationActive.Click += new System.EventHandler(this.SetConfigurationActive_Click);
			// 
			// exportConfiguration
			// 
			this.exportConfiguration.Index = 2;
			resources.ApplyResources(this.exportConfiguration, "exportConfiguration");
			this.exportConfiguration.Click += new System.EventHandler(this.exportConfiguration_Click);
			// 
			// ImportConfiguration
			// 
			this.ImportConfiguration.Index = 3;
			resources.ApplyResources(this.ImportConfiguration, "ImportConfiguration");
			this.ImportConfiguration.Click += new System.EventHandler(this.importConfiguration_Click);
			// 
			// deleteNode
			// 
			this.deleteNode.Index = 4;
			resources.ApplyResources(this.deleteNode, "deleteNode");
			this.deleteNode.Click += new System.EventHandler(this.DeleteNode_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 5;
			resources.ApplyResources(this.menuItem1, "menuItem1");
			// 
			// AutoConfig
			// 
			this.AutoConfig.Index = 6;
			resources.ApplyResources(this.AutoConfig, "AutoConfig");
			this.AutoConfig.Click += new System.EventHandler(this.AutoConfig_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 7;
			resources.ApplyResources(this.menuItem2, "menuItem2");
			// 
			// WriteConfigurationToHardware
			// 
			this.WriteConfigurationToHardware.Index = 8;
			resources.ApplyResources(this.WriteConfigurationToHardware, "WriteConfigurationToHardware");
			this.WriteConfigurationToHardware.Click += new System.EventHandler(this.WriteConfigurationToHardware_Click);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			this.imageList.Images.SetKeyName(2, "");
			this.imageList.Images.SetKeyName(3, "");
			this.imageList.Images.SetKeyName(4, "");
			this.imageList.Images.SetKeyName(5, "");
			this.imageList.Images.SetKeyName(6, "");
			this.imageList.Images.SetKeyName(7, "");
			this.imageList.Images.SetKeyName(8, "");
			this.imageList.Images.SetKeyName(9, "");
			this.imageList.Images.SetKeyName(10, "");
			this.imageList.Images.SetKeyName(11, "");
			this.imageList.Images.SetKeyName(12, "");
			this.imageList.Images.SetKeyName(13, "");
			this.imageList.Images.SetKeyName(14, "");
			this.imageList.Images.SetKeyName(15, "");
			this.imageList.Images.SetKeyName(16, "");
			this.imageList.Images.SetKeyName(17, "");
			this.imageList.Images.SetKeyName(18, "");
			this.imageList.Images.SetKeyName(19, "");
			this.imageList.Images.SetKeyName(20, "");
			this.imageList.Images.SetKeyName(21, "");
			this.imageList.Images.SetKeyName(22, "");
			this.imageList.Images.SetKeyName(23, "");
			this.imageList.Images.SetKeyName(24, "");
			this.imageList.Images.SetKeyName(25, "");
			this.imageList.Images.SetKeyName(26, "");
			this.imageList.Images.SetKeyName(27, "");
			this.imageList.Images.SetKeyName(28, "");
			this.imageList.Images.SetKeyName(29, "");
			this.imageList.Images.SetKeyName(30, "");
			this.imageList.Images.SetKeyName(31, "");
			this.imageList.Images.SetKeyName(32, "");
			this.imageList.Images.SetKeyName(33, "");
			this.imageList.Images.SetKeyName(34, "");
			this.imageList.Images.SetKeyName(35, "");
			this.imageList.Images.SetKeyName(36, "");
			this.imageList.Images.SetKeyName(37, "");
			this.imageList.Images.SetKeyName(38, "");
			this.imageList.Images.SetKeyName(39, "");
			this.imageList.Images.SetKeyName(40, "");
			this.imageList.Images.SetKeyName(41, "");
			this.imageList.Images.SetKeyName(42, "");
			this.imageList.Images.SetKeyName(43, "");
			this.imageList.Images.SetKeyName(44, "");
			this.imageList.Images.SetKeyName(45, "");
			this.imageList.Images.SetKeyName(46, "");
			this.imageList.Images.SetKeyName(47, "");
			this.imageList.Images.SetKeyName(48, "");
			this.imageList.Images.SetKeyName(49, "");
			this.imageList.Images.SetKeyName(50, "");
			this.imageList.Images.SetKeyName(51, "");
			this.imageList.Images.SetKeyName(52, "");
			this.imageList.Images.SetKeyName(53, "");
			this.imageList.Images.SetKeyName(54, "");
			this.imageList.Images.SetKeyName(55, "");
			this.imageList.Images.SetKeyName(56, "");
			this.imageList.Images.SetKeyName(57, "");
			this.imageList.Images.SetKeyName(58, "");
			this.imageList.Images.SetKeyName(59, "");
			this.imageList.Images.SetKeyName(60, "");
			this.imageList.Images.SetKeyName(61, "");
			this.imageList.Images.SetKeyName(62, "");
			this.imageList.Images.SetKeyName(63, "");
			this.imageList.Images.SetKeyName(64, "");
			this.imageList.Images.SetKeyName(65, "");
			this.imageList.Images.SetKeyName(66, "");
			this.imageList.Images.SetKeyName(67, "");
			this.imageList.Images.SetKeyName(68, "");
			this.imageList.Images.SetKeyName(69, "");
			this.imageList.Images.SetKeyName(70, "");
			this.imageList.Images.SetKeyName(71, "Incubation.ico");
			this.imageList.Images.SetKeyName(72, "");
			this.imageList.Images.SetKeyName(73, "");
			this.imageList.Images.SetKeyName(74, "");
			this.imageList.Images.SetKeyName(75, "");
			this.imageList.Images.SetKeyName(76, "");
			this.imageList.Images.SetKeyName(77, "");
			this.imageList.Images.SetKeyName(78, "");
			this.imageList.Images.SetKeyName(79, "");
			this.imageList.Images.SetKeyName(80, "");
			this.imageList.Images.SetKeyName(81, "");
			this.imageList.Images.SetKeyName(82, "NoIncubation.ico");
			this.imageList.Images.SetKeyName(83, "NoIncubationCO2.ico");
			this.imageList.Images.SetKeyName(84, "");
			this.imageList.Images.SetKeyName(85, "");
			this.imageList.Images.SetKeyName(86, "NoIncubationTempSwitch.ico");
			this.imageList.Images.SetKeyName(87, "");
			this.imageList.Images.SetKeyName(88, "");
			this.imageList.Images.SetKeyName(89, "NoFLLEDCombiner.ico");
			this.imageList.Images.SetKeyName(90, "CondenserFokus.ico");
			this.imageList.Images.SetKeyName(91, "FocusStabilizer.ico");
			this.imageList.Images.SetKeyName(92, "REOPolTube.ico");
			this.imageList.Images.SetKeyName(93, "REOFotoTube.ico");
			this.imageList.Images.SetKeyName(94, "NoCondenserFokus.ico");
			this.imageList.Images.SetKeyName(95, "NoFocusStabilizer.ico");
			this.imageList.Images.SetKeyName(96, "NoREOPolTube.ico");
			this.imageList.Images.SetKeyName(97, "NoREOFotoTube.ico");
			this.imageList.Images.SetKeyName(98, "TIRFAngleControl.ico");
			this.imageList.Images.SetKeyName(99, "TIRFLaserChannelControl.ico");
			this.imageList.Images.SetKeyName(100, "NoTIRFAngleControl.ico");
			this.imageList.Images.SetKeyName(101, "NoTIRFLaserChannelControl.ico");
			this.imageList.Images.SetKeyName(102, "FRAPSlider.ico");
			this.imageList.Images.SetKeyName(103, "TIRFSlider.ico");
			this.imageList.Images.SetKeyName(104, "NoFRAPSlider.ico");
			this.imageList.Images.SetKeyName(105, "NoTIRFSlider.ico");
			this.imageList.Images.SetKeyName(106, "welbetor.ico");
			this.imageList.Images.SetKeyName(107, "AOTF.ico");
			this.imageList.Images.SetKeyName(108, "NoAOTF.ico");
			this.imageList.Images.SetKeyName(109, "Aurox.ico");
			this.imageList.Images.SetKeyName(110, "NoAurox.ico");
			this.imageList.Images.SetKeyName(111, "IoCard.ico");
			this.imageList.Images.SetKeyName(112, "NoIoCard.ico");
			this.imageList.Images.SetKeyName(113, "ScanheadAdapter.ico");
			this.imageList.Images.SetKeyName(114, "DetectorAdapter.ico");
			// 
			// compList
			// 
			this.compList.AllowDrop = true;
			resources.ApplyResources(this.compList, "compList");
			this.compList.FullRowSelect = true;
			this.helpProvider1.SetHelpKeyword(this.compList, resources.GetString("compList.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.compList, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("compList.HelpNavigator"))));
			this.compList.HideSelection = false;
			this.compList.MultiSelect = false;
			this.compList.Name = "compList";
			this.helpProvider1.SetShowHelp(this.compList, ((bool)(resources.GetObject("compList.ShowHelp"))));
			this.compList.SmallImageList = this.imageList;
			this.compList.UseCompatibleStateImageBehavior = false;
			this.compList.View = System.Windows.Forms.View.Details;
			this.compList.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.compList_ItemDrag);
			this.compList.SelectedIndexChanged += new System.EventHandler(this.compList_SelectedIndexChanged);
			this.compList.DoubleClick += new System.EventHandler(this.addComp_Click);
			this.compList.Enter += new System.EventHandler(this.compList_Enter);
			// 
			// addComp
			// 
			resources.ApplyResources(this.addComp, "addComp");
			this.addComp.Name = "addComp";
			this.helpProvider1.SetShowHelp(this.addComp, ((bool)(resources.GetObject("addComp.ShowHelp"))));
			this.toolTip1.SetToolTip(this.addComp, resources.GetString("addComp.ToolTip"));
			this.addComp.Click += new System.EventHandler(this.addComp_Click);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.propertyPage);
			this.panel1.Controls.Add(this.applyButton);
			this.panel1.Controls.Add(this.cancelButton);
			this.panel1.Controls.Add(this.okButton);
			this.panel1.Name = "panel1";
			this.helpProvider1.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
			// 
			// propertyPage
			// 
			this.propertyPage.componentsXmlNode = null;
			this.propertyPage.configTreeNode = null;
			this.propertyPage.configurationXmlNode = null;
			this.propertyPage.IconID = 0;
			resources.ApplyResources(this.propertyPage, "propertyPage");
			this.propertyPage.mayBeDeleted = true;
			this.propertyPage.MTBConfiguration = null;
			this.propertyPage.myChildId = 0;
			this.propertyPage.Name = "propertyPage";
			this.helpProvider1.SetShowHelp(this.propertyPage, ((bool)(resources.GetObject("propertyPage.ShowHelp"))));
			this.propertyPage.userComponentsXmlNode = null;
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "applyButton");
			this.applyButton.Name = "applyButton";
			this.helpProvider1.SetShowHelp(this.applyButton, ((bool)(resources.GetObject("applyButton.ShowHelp"))));
			this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.helpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// checkBoxFilter
			// 
			resources.ApplyResources(this.checkBoxFilter, "checkBoxFilter");
			this.checkBoxFilter.Name = "checkBoxFilter";
			this.helpProvider1.SetShowHelp(this.checkBoxFilter, ((bool)(resources.GetObject("checkBoxFilter.ShowHelp"))));
			this.checkBoxFilter.UseVisualStyleBackColor = true;
			this.checkBoxFilter.CheckedChanged += new System.EventHandler(this.checkBoxFilter_CheckedChanged);
			// 
			// textBoxFilter
			// 
			resources.ApplyResources(this.textBoxFilter, "textBoxFilter");
			this.textBoxFilter.Name = "textBoxFilter";
			this.helpProvider1.SetShowHelp(this.textBoxFilter, ((bool)(resources.GetObject("textBoxFilter.ShowHelp"))));
			this.textBoxFilter.TextChanged += new System.EventHandler(this.textBoxFilter_TextChanged);
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.textBoxFilter);
			this.Controls.Add(this.checkBoxFilter);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.addComp);
			this.Controls.Add(this.compList);
			this.Controls.Add(this.configTree);
			this.Controls.Add(this.statusBar);
			this.HelpButton = true;
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarConnection)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarAction)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// STAThread is required for Windows Forms, drag and drop and the common dialogs. An
		/// argument of the form -A:name runs a silent mode that switches the active configuration
		/// without opening a window.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// a service?
			foreach(string sArg in Environment.GetCommandLineArgs())
			{
				// The prefix test is case-insensitive, so both -a: and -A: are accepted; only the
				// first such argument is acted on.
				if (sArg.ToUpper().StartsWith("-A:"))
				{
					// set the active configuration here
					try
					{
						// Everything after the three prefix characters is the configuration name,
						// with its original case kept for the XPath match.
						string sUseConfig = sArg.Substring(3);
						MTBConnection mtbConnection = new MTBConnection();

						string clientId;
						// Logs in with the current UI culture name, unlike the window path, which
						// also honours the culture setting in the application config.
						mtbConnection.Login(Thread.CurrentThread.CurrentUICulture.Name, out clientId);
						IMTBConfiguration mtbConfiguration = mtbConnection.GetConfiguration(clientId);
					
						XmlDocument XmlConfiguration = new XmlDocument();
						// The server's whole configuration document is loaded; the name is set
						// active only if an MTBConfiguration with exactly that Name attribute
						// exists.
						XmlConfiguration.LoadXml(mtbConfiguration.ReadConfiguration());

						// config exists?
						if (XmlConfiguration.SelectSingleNode("//MTBConfiguration[@Name='" + sUseConfig + "']") != null)
						{
							// set it as active
							XmlConfiguration["MTBConfigurations"]["ActiveConfiguration"].InnerText = sUseConfig;

							// The changed document is written back, and ConfigChanged lets other
							// clients of the server learn that the active configuration moved.
							mtbConfiguration.WriteConfiguration(XmlConfiguration.InnerXml);
							mtbConfiguration.ConfigChanged();
						}

						mtbConnection.Logout(clientId);
						mtbConnection.Close();
					}
					catch (Exception) {}

					// The process ends here whether or not the name was found or an error
					// occurred; errors in this mode are silently discarded.
					return;
				}
			}

			// Visual styles must be enabled before the first control is created, which happens in
			// the MainForm constructor.
			Application.EnableVisualStyles();
			Application.DoEvents();
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Restores the saved window bounds and state, shifted by 30 pixels for every other running
		/// process with the same name, then starts the server connection in the background.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// offset windows
			Process p = Process.GetCurrentProcess();
			// The count includes this process, so with three instances running pl.Length is 3 and
			// offset becomes 30 * 2 = 60 pixels.
			Process[] pl = Process.GetProcessesByName(p.ProcessName);
			int offset = 30 * (pl.Length - 1);

			// restore window size and position
			this.Left = Config.MTBConfig.Default.Left + offset;
			this.Top = Config.MTBConfig.Default.Top + offset;
			this.Height = Config.MTBConfig.Default.Height;
			this.Width = Config.MTBConfig.Default.Width;

			// don't restore the position if the new one would be outside the working area
			Region r = new Region(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea);

			// The region is the union of the working areas of all screens, so a window saved on a
			// secondary monitor keeps its position.
			foreach(System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
			{
				r.Union(s.WorkingArea);
			}

			// IsVisible is true if any part of the rectangle touches the region; only a window
			// lying fully off every screen is moved to (offset, offset).
			if (r.IsVisible(new Rectangle(this.Location, this.Size)) == false)
			{
				this.Location = new Point(offset,offset);
			}

			// restore window state
            if (Config.MTBConfig.Default.WindowState != FormWindowState.Minimized)
            {
                // A saved minimized state is not restored, so the window always opens visible.
                this.WindowState = Config.MTBConfig.Default.WindowState;
            }
		
			// init after onshown
			new InitMTBConnectionDelegate(this.InitMTBConnection).BeginInvoke(null, null);
		}

		/// <summary>
		/// Delegate used with asynchronous BeginInvoke so that InitMTBConnection runs on a pool
		/// thread and the window can appear before the slow server calls finish.
		/// </summary>
		public delegate void InitMTBConnectionDelegate();

		/// <summary>
		/// Runs on a pool thread. It logs in, reads the catalogue and user components, wires the
		/// change notification chain and starts the CAN server cache. On failure it shows the
		/// error, logs out if a client ID was issued, and calls Application.Exit.
		/// </summary>
		public void InitMTBConnection()
		{
			// Cleared first so the catch block can tell from its length whether Login returned a
			// client ID that has to be logged out again.
			m_ClientID = "";
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// connect to server
				MTBConfigStatusBar.ShowAction("statusBarAction.ConnectServer");
				// Stored in the field before Login so the catch block and the Closing handler work
				// on the same connection object.
				this.m_MTBConnection = new MTBConnection();
				// An empty or missing culture setting falls back to the thread's UI culture name,
				// which the constructor may already have changed.
				string culture = ConfigurationManager.AppSettings["culture"];
				if ((culture == null) || (culture.Length <= 0))
				{
					culture = Thread.CurrentThread.CurrentUICulture.Name;
				}
				this.m_MTBConnection.Login(culture, out m_ClientID);

				// Every later server call in this form goes through this interface, keyed by the
				// client ID.
				this.m_MTBConfiguration = this.m_MTBConnection.GetConfiguration(m_ClientID);

				MTBConfigStatusBar.ShowAction("statusBarAction.ReadComponentFiles");
				// Only an empty document is created here; ReadConfiguration fills it on the UI
				// thread.
				this.XmlConfiguration = new XmlDocument();
				this.LoadMTBComponents();

				// The user components document is read once here and reloaded after each user
				// component dialog that returns OK.
				this.XmlUserComponents = new XmlDocument();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());

				// Notification chain: the server raises ConfigChangedEvent, the sink forwards it
				// with this client's ID, and OnConfigChangedEvent queues ReadConfiguration onto
				// the UI thread. okButton_Click and the Closing handler detach both links before
				// saving.
				this.configurationEvents = new MTBConfigurationEventSink();
				this.configurationEvents.ClientID = m_ClientID;
				this.configurationEvents.ConfigChangedEvent += new MTBConfigChangedEventHandler(this.OnConfigChangedEvent);
				this.m_MTBConfiguration.ConfigChangedEvent += new MTBConfigChangedEventHandler(this.configurationEvents.OnConfigChangedEvent);

				// The cache is initialized with the same client ID and configuration; the Closing
				// handler closes all of its ports.
				m_MTBConfigCanServerCache = new MTBConfigCanServerCache();
				m_MTBConfigCanServerCache.Initialize(m_ClientID, m_MTBConfiguration);

				Cursor.Current = Cursors.Default;
			}
			catch (Exception ex)
			{
				// The cursor is reset before the message box so it does not stay as a wait cursor
				// while the error is shown.
				Cursor.Current = Cursors.Default;
				ErrorMessageBox.Show(ex);
				
				// cleanup
				try
				{
					// A client ID exists only if Login succeeded, so logout is attempted only in
					// that case; a failure while logging out is reported separately.
					if (m_ClientID.Length > 0)
					{
						this.m_MTBConnection.Logout(m_ClientID);
						this.m_MTBConnection.Close();
					}
				}
				catch (Exception ex2)
				{
					ErrorMessageBox.Show(ex2);
				}
				// abort init
				Application.Exit();
			}

			// Control.BeginInvoke marshals the reload onto the UI thread, where the tree and list
			// controls are built.
			this.BeginInvoke(readConfiguration);
		}

		/// <summary>
		/// Parses the catalogue from the server, merges plug-in fragments into it and expands the
		/// imaging device light paths. The result replaces XMTBComponents, which every catalogue
		/// lookup in this form uses.
		/// </summary>
		public void LoadMTBComponents()
		{
			StringReader reader = new StringReader(m_MTBConfiguration.ReadComponents());
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(reader);
			this.XMTBComponents = xdoc.CreateNavigator();

			// Each InsertAt element names in its Parent attribute an XPath to the catalogue node
			// that receives the element's inner XML.
			XPathNodeIterator it = this.XMTBComponents.Select("MTBComponents/PlugIns/InsertAt");
			while(it.MoveNext())
			{
				try
				{
					// The Parent XPath is evaluated from the shared navigator's current position,
					// which MoveTo below changes on every successful insertion.
					string xpath = it.Current.GetAttribute("Parent", "");

					XPathNavigator compNav;
					compNav = this.XMTBComponents.SelectSingleNode(xpath);
					if(compNav != null)
					{
						// MoveTo puts the shared navigator itself onto the target so AppendChild
						// adds the fragment there. The other catalogue lookups in this form use
						// paths that start with a slash, so they do not depend on where it was
						// left.
						this.XMTBComponents.MoveTo(compNav);
						this.XMTBComponents.AppendChild(it.Current.InnerXml);
					}
				}
				catch(Exception ex)
				{
					ErrorMessageBox.Show(ex);
				}
			}

			// Runs on the merged document, so SubLightPath definitions that arrived through
			// plug-ins are expanded as well.
			InsertImagingDevicesLightPaths(xdoc);
		}

		/* Each ImagingDevice shall provide its own Lightpath, 
		 * but some elements shall be cut out and insert them dynamically at varoius locations.
		 * The sub-light-path to be cut out is given by SubLightPath/LightPath,
		 * each LightPathInsertLocation names the target by its Path attribute and the name suffix by its Suffix attribute. */

		private void InsertImagingDevicesLightPaths(XmlDocument xdoc)
		{
			// For every SubLightPath and each of its LightPathInsertLocation elements, clones the
			// first element under LightPath into the node selected by the location's Path XPath,
			// renaming it with the location's Suffix. A location missing either attribute throws
			// to the caller.
			foreach (XmlNode subLightPath in xdoc.SelectNodes("//SubLightPath"))
			{
				foreach (XmlNode lightPathInsertLocation in subLightPath.SelectNodes("./LightPathInsertLocation"))
				{
					// Path holds an XPath evaluated against the whole catalogue document.
					XmlNode insertLocation = xdoc.SelectSingleNode(lightPathInsertLocation.Attributes["Path"].Value);
					// Only the first element child of the LightPath element is cloned for each
					// location.
					XmlNode lightPathToInsert = subLightPath.SelectSingleNode("./LightPath/*");
					string suffix = lightPathInsertLocation.Attributes["Suffix"].Value;
					CloneNodeWithSuffix(xdoc, insertLocation, lightPathToInsert, suffix);
				}
			}
		}

		/// <summary>
		/// Recursively copies an element tree under insertLocation, appending suffix to every
		/// element name and to the LightPathLocation attribute. For example, an element Camera with
		/// LightPathLocation Port and suffix _2 becomes Camera_2 with LightPathLocation Port_2. No
		/// other attribute is carried over.
		/// </summary>
		private void CloneNodeWithSuffix(XmlDocument doc, XmlNode insertLocation, XmlNode xmlNode, string suffix)
		{
			// The copy is appended as the last child of insertLocation, and its own children are
			// appended beneath it in the loop below.
			XmlNode clone = insertLocation.AppendChild(doc.CreateElement(xmlNode.Name + suffix));
			XmlAttribute at = xmlNode.Attributes["LightPathLocation"];
			if (at != null)
			{
				XmlAttribute att = doc.CreateAttribute("LightPathLocation");
				att.Value = at.Value + suffix;
				clone.Attributes.Append(att);
			}
				
			// Child nodes are cloned in document order, so the copied light path keeps the order
			// of the source.
			foreach (XmlNode node in xmlNode.ChildNodes)
			{
				CloneNodeWithSuffix(doc, clone, node, suffix);
			}
		}

		/// <summary>
		/// Saves the window bounds and state to user settings, offers to save unsaved configuration
		/// changes, and finally closes the CAN ports and logs out of the server.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// save window size, position and state
			if(WindowState == FormWindowState.Normal)
			{
				Config.MTBConfig.Default.Left = this.Left;
				Config.MTBConfig.Default.Top = this.Top;
				Config.MTBConfig.Default.Height = this.Height;
				Config.MTBConfig.Default.Width = this.Width;
			}
			else
			{
				// When the window is maximized or minimized, RestoreBounds holds the normal
				// bounds, so the next start reopens at a normal size.
				Config.MTBConfig.Default.Left = RestoreBounds.Left;
				Config.MTBConfig.Default.Top = RestoreBounds.Top;
				Config.MTBConfig.Default.Height = RestoreBounds.Height;
				Config.MTBConfig.Default.Width = RestoreBounds.Width;
			}
			// The state is saved even when minimized; MainForm_Load refuses to restore that value.
			Config.MTBConfig.Default.WindowState = WindowState;
			Config.MTBConfig.Default.Save();

			// Only set by the one-shot NodeChanged handler, by a version mismatch in
			// ReadConfiguration, and cleared by OK, Cancel and every reload.
			if(m_XmlConfigurationHasChanged)
			{
				DialogResult result;
				result = MessageBox.Show(MTBConfigResource.GetResString("SaveChanges"), this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

				if(result == DialogResult.Yes)
				{
					// Both links of the notification chain are detached before saving, so a change
					// notification raised by the save's ConfigChanged call does not queue a reload
					// into a closing form.
					this.m_MTBConfiguration.ConfigChangedEvent -= new ZENLELIO.MTB.Api.MTBConfigChangedEventHandler(this.configurationEvents.OnConfigChangedEvent);
					this.configurationEvents.ConfigChangedEvent -= new MTBConfigChangedEventHandler(this.OnConfigChangedEvent);

					if(!saveConfiguration())
					{
						e.Cancel = true;
						return;
					}
				}
				else if(result == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
			}

			// The cache is null if InitMTBConnection failed before creating it.
			if(this.m_MTBConfigCanServerCache != null)
			{
				this.m_MTBConfigCanServerCache.CloseAllPorts();
			}

			// Runs on every close that is not cancelled, including Cancel and OK, so the server
			// session always ends with the window.
			m_MTBConnection.Logout(m_ClientID);
			m_MTBConnection.Close();
		}

		/// <summary>
		/// Saves and closes. The notification links are detached first, so a notification raised by
		/// the save's own ConfigChanged call is not routed to ReadConfiguration.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			this.m_MTBConfiguration.ConfigChangedEvent -= new ZENLELIO.MTB.Api.MTBConfigChangedEventHandler(this.configurationEvents.OnConfigChangedEvent);
			this.configurationEvents.ConfigChangedEvent -= new MTBConfigChangedEventHandler(this.OnConfigChangedEvent);

			// The form closes only if the save succeeded. Resetting the flag before Close keeps
			// the Closing handler from asking again.
			if(saveConfiguration())
			{
				this.XmlConfiguration_ResetNodeChangedFlag();
				this.Close();
			}
		}

		/// <summary>
		/// Discards unsaved edits: resetting the flag makes the Closing handler skip the save
		/// prompt, and nothing is written to the server.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.XmlConfiguration_ResetNodeChangedFlag();
			this.Close();
		}

		/// <summary>
		/// Saves without closing. The tree state is recorded first, so if the server's change
		/// notification triggers a reload, ReadConfiguration restores expansion and selection.
		/// </summary>
		private void applyButton_Click(object sender, System.EventArgs e)
		{
			// The flag is not reset here; the next ReadConfiguration run clears it.
			SaveConfigTreeSettings();
			this.saveConfiguration();
		}

		/// <summary>
		/// Puts the selected catalogue component into the selected tree slot, and is also the
		/// list's double-click handler. It relies on enDisableCompButtons having enabled the button
		/// only while both a list item and a tree node are selected.
		/// </summary>
		private void addComp_Click(object sender, System.EventArgs e)
		{
			TreeNode destNode = this.configTree.SelectedNode;
			string newNode = ((MTBConfigCompListTag)compList.SelectedItems[0].Tag).Id;

			// Not silent, so a NotTogetherWith or OnlyTogetherWith conflict is explained to the
			// user; on refusal the tree is left unchanged.
			if(ReplaceIsAllowed(destNode, newNode, false))
			{
				ReplaceNode(destNode, newNode);
			}

			//select next node in config tree
			if (configTree.SelectedNode.FirstNode != null)
			{
				// After a replacement the selection is the new node, so its first child is the
				// next slot to fill.
				configTree.SelectedNode = this.configTree.SelectedNode.FirstNode;
			}
			else
			{
				// Without children, the selection moves to the next sibling of the nearest
				// ancestor that has one, which is the next node in pre-order; at the end of the
				// tree the selection stays where it is.
				for (TreeNode n = this.configTree.SelectedNode; n != null; n = n.Parent)
				{
					if (n.NextNode != null)
					{
						configTree.SelectedNode = n.NextNode;
						break;
					}
				}
			}
		}

		/// <summary>
		/// The add button is usable only while a list item and a tree node are both selected; it is
		/// called after every list or tree change that can alter either.
		/// </summary>
		private void enDisableCompButtons()
		{
			if (compList.SelectedItems.Count > 0 && configTree.SelectedNode != null)
			{
				this.addComp.Enabled = true;
			}
			else
			{
				this.addComp.Enabled = false;
			}
		}

		/// <summary>
		/// May be called from a thread other than the UI thread, so the reload is queued with
		/// BeginInvoke instead of being called directly.
		/// </summary>
		private void OnConfigChangedEvent()
		{
			this.BeginInvoke(this.readConfiguration);
		}

		/// <summary>
		/// One-shot change marker: it sets the flag and detaches itself from all three document
		/// events, so further edits cost nothing. XmlConfiguration_ResetNodeChangedFlag clears the
		/// flag and attaches it again.
		/// </summary>
		private void XmlConfiguration_NodeChanged(object sender, System.Xml.XmlNodeChangedEventArgs e)
		{
			m_XmlConfigurationHasChanged = true;
			
			// Handlers are removed by delegate equality, so these new delegate instances match the
			// ones attached in XmlConfiguration_ResetNodeChangedFlag.
			this.XmlConfiguration.NodeChanged -= new XmlNodeChangedEventHandler(this.XmlConfiguration_NodeChanged);
			this.XmlConfiguration.NodeInserted -= new XmlNodeChangedEventHandler(this.XmlConfiguration_NodeChanged);
			this.XmlConfiguration.NodeRemoved -= new XmlNodeChangedEventHandler(this.XmlConfiguration_NodeChanged);
		}

		/// <summary>
		/// Clears the changed flag and starts listening for the next change. The handler is
		/// attached once per call, so calls must alternate with an actual change or with
		/// XmlConfiguration_NodeChanged.
		/// </summary>
		private void XmlConfiguration_ResetNodeChangedFlag()
		{
			m_XmlConfigurationHasChanged = false;
			
			this.XmlConfiguration.NodeChanged += new XmlNodeChangedEventHandler(this.XmlConfiguration_NodeChanged);
			this.XmlConfiguration.NodeInserted += new XmlNodeChangedEventHandler(this.XmlConfiguration_NodeChanged);
			this.XmlConfiguration.NodeRemoved += new XmlNodeChangedEventHandler(this.XmlConfiguration_NodeChanged);
		}

		EventHandler readConfiguration;

		/// <summary>
		/// Rebuilds the whole tree from the server's configuration. The steps are: clear the
		/// document, read the XML, create the root node, rebuild each configuration, reset change
		/// tracking, mark a version mismatch, restore the tree state and show the page. Errors are
		/// reported in the status bar and in a message box.
		/// </summary>
		private void ReadConfiguration(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				DateTime start = DateTime.Now;

				MTBConfigStatusBar.ShowAction("statusBarAction.InitializeControls");
				// The document object itself is kept, because property pages and event handlers
				// refer to this instance.
				this.XmlConfiguration.RemoveAll();
				// Child numbering is reset before the tree is rebuilt so every reload starts from
				// the same state.
				ChildID.Instance.Reset();
				string configXml;
				try
				{
					configXml = this.m_MTBConfiguration.ReadConfiguration();
				}
				catch(Exception)
				{
					// When the server cannot supply a configuration, a minimal document with an
					// empty active name is used, so the editor still opens with no configurations.
					configXml =
						"<?xml version='1.0' encoding='utf-8'?>" +
						"<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>" +
						"	<ActiveConfiguration/>" +
						"</MTBConfigurations>";
				}

				// The loaded XML is used only as a pattern source; InitConfiguration moves its
				// MTBConfiguration elements out and rebuilds them.
				this.XmlConfiguration.LoadXml(configXml);
				this.InitConfigTree();
				this.InitConfiguration();
				// Change tracking starts only after the tree is built, so the XML edits made while
				// rebuilding do not count as user changes.
				this.XmlConfiguration_ResetNodeChangedFlag();
				// mark the configuration as changed if it was written by another version
				if (MTBConfigUtil.GetInnerText(XmlConfiguration["MTBConfigurations"]["MTBVersion"]) != Application.ProductVersion.ToString())
				{
					// A document saved by a different program version is marked as changed, so
					// closing offers to save it; saveConfiguration stamps the current MTBVersion.
					this.XmlConfiguration_NodeChanged(null, null);
				}

				// When no configuration is active, nothing was selected while building, so the
				// first root, the node for the whole document, is selected.
				if (this.configTree.SelectedNode == null)
				{
					this.configTree.SelectedNode = this.configTree.Nodes[0];
				}

				// A snapshot recorded by Apply is applied after the selection default above and is
				// used only once.
				RestoreConfigTreeSettings();
				UpdatePropertyPage();

				enDisableCompButtons();

				MTBConfigStatusBar.ShowAction("statusBarAction.Ready");
				Cursor.Current = Cursors.Default;

				DateTime now = DateTime.Now;
				// Trace output only; it records how long the reload took.
				Trace.WriteLine("Duration: " + now.Subtract(start).ToString());
				m_LoadFinished.Set();
			}
			catch(Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MTBConfigStatusBar.ShowAction("statusBarAction.ErrorReadingConfiguration");
				ErrorMessageBox.Show(ex);
			}
		}

		/// <summary>
		/// Clears the tree and adds its first root, which is bound to the MTBConfigurations element
		/// itself with image 1. It gets the page constructor that receives this form.
		/// </summary>
		public void InitConfigTree()
		{
			this.configTree.Nodes.Clear();
			TreeNode auto = this.configTree.Nodes.Add(MTBConfigResource.GetComponentName("Configuration.Auto"));
			auto.ImageIndex = 1;
			auto.SelectedImageIndex = 1;
			// A missing catalogue node Configuration.Auto makes GetPropertyPage show an error and
			// leave the Tag null.
			auto.Tag = GetPropertyPage("Configuration.Auto", auto, this.XmlConfiguration["MTBConfigurations"], this); // root element
		}

		/// <summary>
		/// Rebuilds every configuration from scratch. A clone of the root keeps the saved elements
		/// as patterns, the live elements are removed, and each configuration is regenerated from
		/// the catalogue and then matched to its saved state.
		/// </summary>
		public void InitConfiguration()
		{
			XmlNode destinationNode = this.XmlConfiguration["MTBConfigurations"];
			//Move all configuration nodes to an extra list
			XmlNode configurationList = destinationNode.Clone();
			// Removing the nodes while iterating is possible here because SelectNodes returns a
			// node list that is walked separately from the document's child collection.
			foreach(XmlNode node in destinationNode.SelectNodes("MTBConfiguration"))
			{
				destinationNode.RemoveChild(node);
			}
			// Read before the rebuild; InitAddConfiguration compares each configuration's Name
			// with this text.
			string activeConfigurationName = destinationNode["ActiveConfiguration"].InnerXml;
			foreach(XmlNode pattern in configurationList.SelectNodes("MTBConfiguration"))
			{
				try
				{
					// A failure in one configuration is reported and the loop moves on, so the
					// others still appear.
					InitAddConfiguration(pattern, activeConfigurationName);
				}
				catch(Exception ex)
				{
					ErrorMessageBox.Show(ex);
				}
			}
		}

		/// <summary>
		/// Adds one configuration to the XML and the tree from a saved MTBConfiguration element,
		/// using it as the pattern for the saved component choices. It is used both on reload and
		/// on import.
		/// </summary>
		private void InitAddConfiguration(XmlNode pattern, string activeConfigurationName)
		{
			string configurationName = pattern.Attributes["Name"].InnerText;
			// Painting and AfterSelect are held off while the subtree is built, and the finally
			// block always releases them.
			BeginUpdateUI();
			try
			{
				if (configurationName == activeConfigurationName)
				{
					// Configuration.Active and Configuration are catalogue node types; the
					// configuration's own name replaces the type's default Name attribute.
					TreeNode n = InsertNode(this.XmlConfiguration, configurationName, "", this.configTree.Nodes, "", 0, "Configuration.Active");
					TreeNode t = RestoreConfig(n, pattern, null, configurationName);
					SetActiveConfigurationView(t);
				}
				else
				{
					TreeNode n = InsertNode(this.XmlConfiguration, configurationName, "", this.configTree.Nodes, "", 0, "Configuration");
					TreeNode t = RestoreConfig(n, pattern, null, configurationName);
					// Inactive configurations are coloured gray but are not selected or expanded.
					SetConfigTreeForeColor(t, ConfigForeColor);
				}
			}
			catch (Exception e)
			{
				// The inner error is kept as the cause; the outer message names the configuration
				// that failed.
				throw new Exception(string.Format(MTBConfigResource.GetResString("Exception.RestoreConfigFailed"),
					configurationName), e);
			}
			finally
			{
				EndUpdateUI();
			}
		}

		/// <summary>
		/// Recursively turns a freshly generated subtree into the saved one. With a uniqueName, the
		/// generated component at configParent is replaced by the saved component. Then each child
		/// slot is matched to a saved pattern element, and the page reads its saved values. Returns
		/// null after reporting an error.
		/// </summary>
		private TreeNode RestoreConfig(TreeNode configParent, XmlNode pattern, string uniqueName, string configurationName)
		{
			TreeNode node;
			// A null uniqueName marks the top level: the configuration root already exists and is
			// kept as it is.
			if (uniqueName != null) //MTBConfigurations is the root
			{
				try
				{
					// A saved name that is no longer in the catalogue is looked up in
					// IDCompatibilityList, whose ID elements map an old attribute to a new name.
					System.Xml.XPath.XPathNavigator componentNavigator = this.XMTBComponents.SelectSingleNode(
						"/MTBComponents/Nodes/Node[@Name='" + uniqueName + "']");
					if (componentNavigator == null)
					{
						//"Name" in MTB.xml has not been found, so try "new" name:
						System.Xml.XPath.XPathNavigator nav =
							this.XMTBComponents.SelectSingleNode("/MTBComponents/IDCompatibilityList/ID[@old='" + uniqueName + "']");
						// The new name is used only if it resolves to a catalogue node; otherwise
						// the old name leads to the NodeNotFound error below.
						if (nav != null)
						{
							string newName = nav.GetAttribute("new", "");
							if (newName != null && newName != "")
							{
								componentNavigator = this.XMTBComponents.SelectSingleNode("/MTBComponents/Nodes/Node[@Name='" + newName + "']");
								if (componentNavigator != null)
								{
									uniqueName = newName;
								}
							}

						}
					}
					if (componentNavigator != null) 
					{
						// The replacement is built without UI updates and without a pattern, so it
						// first gets default children, which the loop below then restores.
						node = ReplaceNode(configParent, uniqueName, false);
					}
					else
					{
						throw new Exception(string.Format(MTBConfigResource.GetResString("Exception.NodeNotFound"), uniqueName));
					}
				}
				catch(Exception e)
				{
					// The error is shown at once rather than thrown, so one unknown component does
					// not stop the rest of the configuration from loading.
					ErrorMessageBox.Show(new Exception(string.Format(MTBConfigResource.GetResString("Exception.RestoreConfigFailed"),
						configurationName), e));

					return null;
				}
			}
			else
			{
				node = configParent;
			}

			// Each child tree node represents one slot of its parent, identified by its child ID,
			// which is used to find the saved element for that slot.
			foreach (TreeNode child in node.Nodes)
			{
				// Negative child IDs are not stable between runs, so the slot is matched by name
				// instead. The search tries elements with a ChildId and text equal to the name,
				// then with MyChildId, then any ChildId, then any MyChildId. The first negative
				// value found wins. For example, a saved element with ChildId -3 whose text is the
				// child's name sets id to -3.
				int id = ((IHierarchy)child.Tag).myChildId;
				if (id < 0)
				{
					//System can´t restore components withe childids < 0
					//and there are no unique node names for it. So we need the old one:
					string myName = MTBConfigUtil.GetInnerText(((IPropertyPage)child.Tag).configurationXmlNode.Attributes["Name"]);
					//try to find  matching pattern childId
					XmlNodeList r = pattern.SelectNodes("node()[@ChildId and node()='" + myName + "']/@ChildId");
					// Each fallback runs only if the previous query found nothing.
					if (r.Count == 0)
					{
						r = pattern.SelectNodes("node()[@MyChildId and node()='" + myName + "']/@MyChildId");
					}
					if (r.Count == 0)
					{
						r = pattern.SelectNodes("node()[@ChildId]/@ChildId");
					}
					if (r.Count == 0)
					{
						r = pattern.SelectNodes("node()[@MyChildId]/@MyChildId");
					}
					foreach (XmlNode matchingId in r)
					{
						// Only negative matches are taken; if all matches are zero or positive, id
						// keeps the generated negative value.
						if (int.Parse(matchingId.InnerText) < 0)
						{
							id = int.Parse(matchingId.InnerText);
							break;
						}
					}
				}
				// A slot with no matching saved element keeps its generated default component.
				XmlNode childNodePattern = this.FindPatternNode(pattern, id);

				if (childNodePattern != null)
				{
					string childName = MTBConfigUtil.GetInnerText(childNodePattern.Attributes["Name"]);

					// rekursiv aufrufen
					RestoreConfig(child, childNodePattern, childName, configurationName);
				}
			}

			// Called after the children are restored, so the page's saved values are applied on
			// top of the final child components.
			if (pattern != null)
			{
				((IPropertyPage)node.Tag).initFromConfig(pattern);
			}

			return node;
		}

		//The Overloaded FindPatternNode-Method searches the given node for 
		//childs with a given MyChildId in self an all others descendants
		//It's used to find a matching child node in a saved configuration if
		//the components of the node has been changed since the configuration has been saved.

		private XmlNode FindPatternNode(XmlNode pattern, int childId)
		{
			// The ID is formatted with the invariant culture so the XPath literal matches the
			// stored attribute text. The search widens step by step: descendants of the pattern,
			// then any Component under an ancestor Components element, then any Device under an
			// ancestor Devices element, then anywhere in the enclosing MTBConfiguration.
			string childIdString = childId.ToString(CultureInfo.InvariantCulture);

			//try to find by MyChildId
			XmlNode childNodePattern = pattern.SelectSingleNode(".//node()[@MyChildId='" + childIdString + "']");

			//try to find by upper Component Element MyChildId
			if (childNodePattern == null)
			{
				// The ancestor axes let a slot find a component or device stored elsewhere in the
				// saved configuration, where components and devices are kept as sibling lists
				// rather than nested.
				childNodePattern = pattern.SelectSingleNode("ancestor::Components//Component[@MyChildId='" + childIdString + "']");
			}
			//may be it's in the Device section
			if (childNodePattern == null)
			{
				childNodePattern = pattern.SelectSingleNode("ancestor::Devices//Device[@MyChildId='" + childIdString + "']");
			}

			if (childNodePattern == null)
			{
				// The last step accepts the first element in document order with this MyChildId
				// anywhere in the configuration.
				childNodePattern = pattern.SelectSingleNode("ancestor::MTBConfiguration//node()[@MyChildId='" + childIdString + "']");

			}

			return childNodePattern;
		}

		//The Overloaded FindPatternNode-Method searches the given node for
		//childs with a given Name in self an all others descendants
		//It's used to find a matching child node in a saved configuration if
		//the components of the node has been changed since the configuration has been saved.
		//Warning: if allowed Node Names are not unique in the whole configuration
		//this method could return the wrong node.

		private XmlNode FindPatternNode(XmlNode pattern, string uniqueName)
		{
			//try to find by unique Name (childs in Components and Devices Elements have an unique Name)
			XmlNode childNodePattern = pattern.SelectSingleNode(".//node()[@Name='" + uniqueName + "']");

			//try to find child node by the Component Element Name
			if (childNodePattern == null)
			{
				// Uses the same widening order as the child ID overload, keyed on the Name
				// attribute instead of MyChildId.
				childNodePattern = pattern.SelectSingleNode("ancestor::Components//Component[@Name='" + uniqueName + "']");
			}
			//may be it's in the Device section
			if (childNodePattern == null)
			{
				childNodePattern = pattern.SelectSingleNode("ancestor::Devices//Device[@Name='" + uniqueName + "']");
			}

			if (childNodePattern == null)
			{

				childNodePattern = pattern.SelectSingleNode("ancestor::MTBConfiguration//node()[@Name='" + uniqueName + "']");
			}
			return childNodePattern;
		}

		/// <summary>
		/// The page constructor without the form argument is used, which is how AddConfigTreeNode
		/// builds every non-root node.
		/// </summary>
		private PropBase GetPropertyPage(string Name, TreeNode configNode, XmlNode configurationXmlNode)
		{
			return GetPropertyPage(Name, configNode, configurationXmlNode, null);
		}

		/// <summary>
		/// Creates the property page for a catalogue node. The PropertyClass element names the page
		/// type, with PropBase as default. Which constructor runs depends on the argument count:
		/// six with the form, five without. A missing catalogue node is reported and yields null.
		/// </summary>
		private PropBase GetPropertyPage(string Name, System.Windows.Forms.TreeNode configNode, System.Xml.XmlNode configurationXmlNode, MainForm mainForm)
		{
			string xpath = "/MTBComponents/Nodes/Node[@Name='" + Name + "']";
			System.Xml.XPath.XPathNavigator componentNavigator = this.XMTBComponents.SelectSingleNode(xpath);
			if(componentNavigator == null)
			{
				ErrorMessageBox.Show(new Exception(string.Format(MTBConfigResource.GetResString("Exception.NodeNotFound"), xpath)));
				return null;
			}

			// An empty or missing PropertyClass element falls back to the base page class.
			string PropClassAsString = MTBConfigUtil.GetInnerText(componentNavigator, "PropertyClass");
			if (PropClassAsString.Length == 0)
				PropClassAsString = "ZENLELIO.MTB.Config.PropBase";

			// throwOnError is true, so an unknown class name throws instead of returning null.
			Type PropClass = Type.GetType(PropClassAsString, true);
			object[] args;
			// Every page receives its tree node, its configuration element, its catalogue entry,
			// the user components root and the server interface, in this order.
			if (mainForm != null)
			{
				args = new object[] { configNode, configurationXmlNode, componentNavigator, this.XmlUserComponents.FirstChild, m_MTBConfiguration, mainForm };
			}
			else
			{
				args = new object[] { configNode, configurationXmlNode, componentNavigator, this.XmlUserComponents.FirstChild, m_MTBConfiguration };
			}

			// CreateInstance picks the public constructor whose parameters match these arguments.
			return (PropBase)Activator.CreateInstance(PropClass, args);
		}

		/// <summary>
		/// Every selection change swaps in the selected node's page and refills the component list
		/// for its slot; the list is rebuilt only when the parent types change.
		/// </summary>
		private void configTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.UpdatePropertyPage();
			this.UpdateComponentList(true);
		}

		/// <summary>
		/// Swaps the selected node's page into the panel in place of the current one, keeping its
		/// location and size. deactivate and activate bracket the swap so pages can store or load
		/// their control values.
		/// </summary>
		private void UpdatePropertyPage()
		{
			// Position and size come from the outgoing page, so every page occupies the same area
			// of the panel.
			Point pos = this.propertyPage.Location;
			Size size = this.propertyPage.Size;
			this.propertyPage.deactivate();
			this.panel1.Controls.Remove(this.propertyPage);

			// A tree node whose Tag is null, because its catalogue node was missing, makes this
			// line throw.
			this.propertyPage = (PropBase)this.configTree.SelectedNode.Tag;
			this.propertyPage.Location = pos;
			this.propertyPage.Size = size;
			this.propertyPage.activate();
			this.panel1.Controls.Add(this.propertyPage);

			// A page whose controls reach beyond the panel scrolls to them: its group box, docked to
			// fill the page, grows to hold every shown control placed on it.
			Rectangle used = Rectangle.Empty;
			// The page is expected to have at least one control, the group box, whose children
			// decide the scroll extent.
			foreach (Control control in this.propertyPage.Controls[0].Controls)
			{
				if (control.Visible && control.Dock == DockStyle.None)
					used = Rectangle.Union(used, control.Bounds);
			}
			this.propertyPage.AutoScroll = true;
			// Rectangle.Union with the initial empty rectangle includes the origin, so the extent
			// is measured from (0,0). For example, controls reaching x 300 and y 200 give a
			// minimum scroll size of 310 by 210.
			this.propertyPage.AutoScrollMinSize = new Size(used.Right + 10, used.Bottom + 10);
		}

		/// <summary>
		/// Fills the component list with every catalogue node whose Type is allowed in the selected
		/// slot. The allowed types come from the parent page's Child entry for the selected node's
		/// child ID. The column layout and sort order depend on those types. With useCache true,
		/// the list is rebuilt only when the allowed types differ from the last fill.
		/// </summary>
		public void UpdateComponentList(bool useCache)
		{
			Cursor.Current = Cursors.WaitCursor;
			// Find component-list filter
			Child parentChild = null;
			// A root node has no parent, so no Child entry is found and the type string stays
			// empty.
			TreeNode parentNode = this.configTree.SelectedNode.Parent;
			if (parentNode != null)
			{
				// The slot is found by the child ID of the page currently shown, so
				// UpdatePropertyPage must have run for the same node first.
				parentChild = ((IHierarchy)parentNode.Tag).getChild(this.propertyPage.myChildId);
			}

			// Types are joined with a trailing space, so a slot allowing only Reflector gives
			// "Reflector ". The string serves both as the cache key stored in compList.Tag and for
			// the substring tests below.
			string parentTypes = "";
			try
			{
				// Create composite "Type"-string from all child node types
				if (parentChild != null)
				{
					foreach (ChildType cType in parentChild.Types)
					{
						parentTypes = parentTypes + cType.Type + " ";
					}
				}
			}
			catch(Exception)
			{}

			// Clear all components from list and add new components
			if((string)this.compList.Tag != parentTypes || !useCache)
			{
				// A rebuild clears the text filter first, so the new items are shown unfiltered.
				this.checkBoxFilter.Checked = false;
				this.compList.Tag = parentTypes;
				this.compList.Clear();

				// Contains tests for substrings, so any type name containing Objective selects
				// this layout. The widths are shares of the list width minus 4: at 404 pixels they
				// are 160, 76, 76 and 76. The list is sorted ascending by magnification, compared
				// as numbers.
				if (parentTypes.Contains("Objective") || parentTypes.Contains("REO_Objective"))
				{
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.Name"),
						(int)(0.4 * (this.compList.Width - 4)), HorizontalAlignment.Left);
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.Magnification"),
						(int)(0.19 * (this.compList.Width - 4)), HorizontalAlignment.Left);
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.Aperture"),
						(int)(0.19 * (this.compList.Width - 4)), HorizontalAlignment.Left);
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.OrderNr"),
						(int)(0.19 * (this.compList.Width - 4)), HorizontalAlignment.Left);

					// One comparer per column: text for name and order number, numbers for
					// magnification and aperture.
					m_sortMgr.SetComparerTypes(new Type[] {
						typeof (EV.Windows.Forms.ListViewTextSort),
						typeof (EV.Windows.Forms.ListViewDoubleSort),
						typeof (EV.Windows.Forms.ListViewDoubleSort),
						typeof (EV.Windows.Forms.ListViewTextSort)});
					m_sortMgr.Sort(1, SortOrder.Ascending);
				}
				else if(
					parentTypes.Contains("Reflector") ||
					parentTypes.Contains("ImagerZ2M2_TLDICPrisms") ||
					parentTypes.Contains("EmissionFilter") ||
					parentTypes.Contains("Beamsplitter") ||
					parentTypes.Contains("Beamcombiner") ||
					parentTypes.Contains("ExcitationFilter")
					)
				{
					// Filter, beamsplitter, combiner and prism slots show a name and an
					// order-number column, at 50 and 30 percent of the width, and keep catalogue
					// order.
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.Name"),
						(int)(0.5 * (this.compList.Width - 4)), HorizontalAlignment.Left);
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.OrderNr"),
						(int)(0.3 * (this.compList.Width - 4)), HorizontalAlignment.Left);

					m_sortMgr.SetComparerTypes(new Type[] { typeof (EV.Windows.Forms.ListViewTextSort), typeof (EV.Windows.Forms.ListViewTextSort) });
					m_sortMgr.Sort(0, SortOrder.None);
				}
				else
				{
					// All other slots get one name column at half the width; only Microscope_CAN29
					// slots are sorted by name.
					this.compList.Columns.Add(MTBConfigResource.GetResString("compList.Name"),
						(this.compList.Width - 4) / 2, HorizontalAlignment.Left);

					m_sortMgr.Sort(0, SortOrder.None);
					m_sortMgr.SetComparerTypes(new Type[] { typeof (EV.Windows.Forms.ListViewTextSort) });
                    // The comparers were just replaced, so the sort is applied again to match this
                    // slot's rule.
                    if (parentTypes.Contains("Microscope_CAN29"))
                    {
                        m_sortMgr.Sort(0, SortOrder.Ascending);
                    }
                    else
                    {
                        m_sortMgr.Sort(0, SortOrder.None);
                    }
				}

				try
				{
					if (parentChild != null)
					{
						// m_lvis is rebuilt from scratch; items from every allowed type are
						// collected, and an item whose texts equal an earlier item's is added only
						// once.
						m_lvis.Clear();
						foreach (ChildType cType in parentChild.Types)
						{
							// Every catalogue node with this exact Type attribute becomes one list
							// entry.
							string xpath = "/MTBComponents/Nodes/Node[@Type='" + cType.Type + "']";
							XPathNodeIterator xpni = this.XMTBComponents.Select(xpath);
							while (xpni.MoveNext())
							{
								string name = xpni.Current.GetAttribute("Name", "");

								// The displayed values come from the node's Configuration child
								// element whose Name equals the node's own Name.
								XPathNavigator configChild = xpni.Current.SelectSingleNode("Configuration/child::node()[@Name='" + name + "']");
								ListViewItem lvi = new ListViewItem(MTBConfigResource.GetComponentName(configChild, xpni.Current));
								lvi.ImageIndex = GetIconID(xpni.Current);

								if (parentTypes.Contains("Objective") || parentTypes.Contains("REO_Objective"))
								{
									lvi.SubItems.Add(MTBConfigUtil.GetInnerText(configChild, "Magnification"));
									string aperture = MTBConfigUtil.GetInnerText(configChild, "Aperture");
									// An aperture of -1 is shown as an empty cell.
									if (aperture == "-1")
									{
										aperture = string.Empty;
									}
									lvi.SubItems.Add(aperture);
									lvi.SubItems.Add(MTBConfigUtil.GetInnerText(configChild, "OrderNo"));
								}
								else if(
									parentTypes.Contains("Reflector") ||
									parentTypes.Contains("ImagerZ2M2_TLDICPrisms") ||
									parentTypes.Contains("EmissionFilter") ||
									parentTypes.Contains("Beamsplitter") ||
									parentTypes.Contains("Beamcombiner") ||
									parentTypes.Contains("ExcitationFilter")
									)
								{
									lvi.SubItems.Add(MTBConfigUtil.GetInnerText(configChild, "OrderNo"));
								}

								// Items with a DialogClass cannot be dragged onto the tree;
								// configTree_DragOver refuses them based on this tag.
								string dialogClass = MTBConfigUtil.GetInnerText(xpni.Current, "DialogClass");
								if (dialogClass.Length == 0)
									dialogClass = null;

								// The tag keeps the catalogue name as Id, which addComp_Click and
								// the drag handlers pass to ReplaceNode.
								MTBConfigCompListTag tag = new MTBConfigCompListTag(name, cType.Type, dialogClass);

								lvi.Tag = tag;

								// add only new items
								if (!m_lvis.Exists((System.Predicate<System.Windows.Forms.ListViewItem>)
									delegate(System.Windows.Forms.ListViewItem s)
									{ return isItemEqual(ref s, ref lvi); }))
								{
									// Duplicates are compared by visible text only, so two
									// catalogue nodes with identical name and column texts appear
									// as one entry.
									m_lvis.Add(lvi);
								}
							}
						}
						this.compList.Items.AddRange(m_lvis.ToArray());
					}
				}
				catch (Exception) { }
			}
			this.enDisableCompButtons();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// check whether the two list view items are equal in their texts and subitem texts.
		/// </summary>
		private bool isItemEqual(ref System.Windows.Forms.ListViewItem a, ref System.Windows.Forms.ListViewItem b)
		{
			// The item text equals the first subitem's text, so the loop starts at index 1; items
			// with different column counts are never equal.
			if (a.Text != b.Text) return false;
			if (a.SubItems.Count != b.SubItems.Count) return false;
			for (int j = 1; j < a.SubItems.Count; j++)
			{
				if (a.SubItems[j].Text != b.SubItems[j].Text) return false;
			}
			return true;
		}

		/// <summary>
		/// The check box turns the text filter on or off: checking applies the current text at
		/// once, unchecking shows the full m_lvis again.
		/// </summary>
		private void checkBoxFilter_CheckedChanged(object sender, EventArgs e)
		{
			this.textBoxFilter.Enabled = this.checkBoxFilter.Checked;
			if (this.checkBoxFilter.Checked)
			{
				// Called with nulls only to reuse the filtering logic; the handler does not read
				// its arguments.
				this.textBoxFilter_TextChanged(null, null);
			}
			else
			{
				compList.Items.Clear();
				compList.Items.AddRange(m_lvis.ToArray());
			}
		}

		/// <summary>
		/// Synchronized locks on the form instance, so two filter passes never rebuild the list at
		/// the same time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void textBoxFilter_TextChanged(object sender, EventArgs e)
		{
			if (this.checkBoxFilter.Checked)
			{
				ArrayList a = new ArrayList();
				foreach (ListViewItem lvi in m_lvis)
				{
					// Case-insensitive substring match on the name and, failing that, on every
					// subitem. An empty filter text matches every item.
					if (lvi.Text.ToLowerInvariant().Contains(this.textBoxFilter.Text.ToLowerInvariant()))
					{
						a.Add(lvi);
					}
					else
					{
						for (int j = 0; j < lvi.SubItems.Count; j++)
						{
							if (lvi.SubItems[j].Text.ToLowerInvariant().Contains(this.textBoxFilter.Text.ToLowerInvariant()))
							{
								a.Add(lvi);
								break;
							}
						}
					}
				}

				// The filtered items are the same objects as in m_lvis, so clearing the filter
				// restores them without creating new ones.
				this.compList.Items.Clear();
				this.compList.Items.AddRange((ListViewItem[])a.ToArray(typeof(ListViewItem)));
			}
		}

		/// <summary>
		/// A right click moves the selection to the node under the pointer, so the context menu and
		/// its enabled states refer to that node. A click on empty space clears the selection.
		/// </summary>
		private void configTree_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				this.configTree.SelectedNode = this.configTree.GetNodeAt(e.X, e.Y);
			}
 		}

		/// <summary>
		/// Delete removes the selected node only if its page allows deletion, without asking for
		/// confirmation; the key is marked handled either way.
		/// </summary>
		private void configTree_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				if(IsDeleteAllowed())
				{
					DeleteTreeNode(this.configTree.SelectedNode);
				}
				
				e.Handled = true;
			}
		}

		/// <summary>
		/// Lets every page write its control values into the XML, deepest nodes first, so a
		/// parent's prepareSave sees its children's finished data. An error is rethrown with the
		/// name of the failing node.
		/// </summary>
		private void PrepareSave(TreeNodeCollection nodes)
		{
			if (nodes.Count == 0)
			{
				return;
			}

			foreach (TreeNode cn in nodes)
			{
				// Recursion comes before the node's own call, giving a post-order walk.
				this.PrepareSave(cn.Nodes);
				try
				{
					((IPropertyPage)cn.Tag).prepareSave();
				}
				catch (Exception e)
				{
					throw new Exception(string.Format(MTBConfigResource.GetResString("Exception.PrepareSaveFailed"),
						cn.Text), e);
				}
			}
		}

		private void saveConfiguration_Click(object sender, System.EventArgs e)
		{
			saveConfiguration();
		}

		/// <summary>
		/// Writes the edited configuration to the server. The steps run in this order: pages write
		/// their values, the light path is recalculated, the current MTBVersion is stamped, the
		/// result is compared with the server's copy, and it is written only if it differs. Returns
		/// false after showing any error.
		/// </summary>
		private bool saveConfiguration()
		{
			bool ret = true;
			try
			{
				// Covers all roots, including the node for the whole document.
				PrepareSave(configTree.Nodes);

				MTBConfigStatusBar.ShowAction("statusBarAction.CalcLightPath");
				// Must follow PrepareSave, because the light path is derived from the component
				// XML the pages have just written.
				MTBConfigLightPath.UpdateConfiguration(this.XmlConfiguration, this.XMTBComponents);
				// Stamping the version here is what lets ReadConfiguration tell later whether a
				// saved document came from a different version.
				MTBConfigUtil.SetElement(this.XmlConfiguration.DocumentElement, "MTBVersion", Application.ProductVersion.ToString());

				string oldXml = string.Empty;
				try
				{
					// A missing server file leaves oldXml empty, so the configuration is always
					// written in that case.
					oldXml = this.m_MTBConfiguration.ReadConfiguration();
				}
				catch (System.IO.FileNotFoundException) {}
				
				// Comparing the full text skips the write and the change notification when nothing
				// differs.
				if(oldXml != this.XmlConfiguration.OuterXml)
				{
					MTBConfigStatusBar.ShowAction("statusBarAction.SaveConfiguration");
					// ConfigChanged runs only after a real write; MTBException from that
					// notification is ignored because the write has already succeeded.
					this.m_MTBConfiguration.WriteConfiguration(this.XmlConfiguration.OuterXml);
					try
					{
						// try to trigger a config update
						this.m_MTBConfiguration.ConfigChanged();
					}
					catch (MTBException)
					{}
				}
			}
			catch(Exception ex)
			{
				ret = false;
				ErrorMessageBox.Show(ex);
			}
			finally
			{
				MTBConfigStatusBar.ShowAction("statusBarAction.Ready");
			}

			return ret;
		}

		private void about_Click(object sender, System.EventArgs e)
		{
			MTBConfigAboutBox aboutBox = new MTBConfigAboutBox(this.m_MTBConnection);
			aboutBox.ShowDialog();
			aboutBox.Dispose();
		}

		/// <summary>
		/// Sends an F1 keystroke to the focused control, so the HelpProvider settings of that
		/// control decide which help is shown.
		/// </summary>
		private void Help_Click( object sender, System.EventArgs e )
		{
			System.Windows.Forms.SendKeys.Send("{F1}");
		}

		private void menuItemCheckNameResources_Click(object sender, System.EventArgs e)
		{
			CheckNameResources nameResources = new CheckNameResources(this.XMTBComponents);
			nameResources.ShowDialog();
			nameResources.Dispose();
		}

		/// <summary>
		/// Debug check: creates a new configuration and fills every slot, in turn, with every
		/// catalogue component allowed there, recursively. The shared flags limit objectives and
		/// reflectors after their first full pass.
		/// </summary>
		private void menuItemCheckConfiguration_Click(object sender, System.EventArgs e)
		{
			// AddNewConfiguration makes the new configuration active.
			TreeNode newNode = AddNewConfiguration(this.GetNewConfigurationName());
			bool reflectorsTested = false;
			bool objectivesTested = false;
			this.compList.BeginUpdate();
			CheckConfigurationNode(newNode, ref reflectorsTested, ref objectivesTested);
			this.compList.EndUpdate();
		}

		private void menuItemCheckAutoConfig_Click(object sender, System.EventArgs e)
		{
			CheckAutoConfig autoconfig = new CheckAutoConfig(this.XMTBComponents);
			autoconfig.ShowDialog();
			autoconfig.Dispose();
		}

		/// <summary>
		/// Walks every child slot of node and tries each catalogue component of each allowed type
		/// by replacing the slot and recursing into the replacement. The first Objective and the
		/// first Reflector slot get every candidate; later ones stop after five.
		/// </summary>
		private void CheckConfigurationNode(TreeNode node, ref bool reflectorsTested, ref bool objectivesTested)
		{
			try
			{
				foreach(TreeNode childNode in node.Nodes)
				{
					TreeNode newChildNode = childNode;
					Child child = ((IHierarchy)node.Tag).getChild(((IHierarchy)childNode.Tag).myChildId);
					foreach(ChildType childType in child.Types)
					{
						// int.MaxValue stands for no limit; the decrement below cannot reach it
						// within any catalogue size.
						int maxComponents = int.MaxValue;
						if (childType.Type == "Objective")
						{
							// The flag is shared across the whole recursion through ref, so only
							// the first slot of each of these types gets a full pass.
							if (objectivesTested)
							{
								maxComponents = 5;
							}
							else
							{
								objectivesTested = true;
							}
						}
						if (childType.Type == "Reflector")
						{
							if (reflectorsTested)
							{
								maxComponents = 5;
							}
							else
							{
								reflectorsTested = true;
							}
						}

						string xpath = "/MTBComponents/Nodes/Node[@Type='" + childType.Type + "']";
						XPathNodeIterator xpni = this.XMTBComponents.Select(xpath);
						while(xpni.MoveNext())
						{
							// The decrement happens after the test, so a limit of 5 lets exactly
							// five candidates through: values 5, 4, 3, 2 and 1 pass, and 0 stops.
							if (maxComponents-- <= 0) break;
							string name = xpni.Current.GetAttribute("Name", "");

							// Each candidate replaces the previous one in the same slot, so after
							// the loop the slot holds the last candidate tried.
							newChildNode = ReplaceNode(newChildNode, name);
							// Lets the window repaint and respond during the long check.
							Application.DoEvents();

							// Recursion tests the slots of the component just inserted before the
							// next candidate replaces it.
							CheckConfigurationNode(newChildNode, ref reflectorsTested, ref objectivesTested);
						}
					}
				}
			}
			catch(Exception ex)
			{
				ErrorMessageBox.Show(ex);
			}
		}

		private void menuItemCheckLightPath_Click(object sender, System.EventArgs e)
		{
			CheckLightPath lightPath = new CheckLightPath(this.XMTBComponents);
			lightPath.ShowDialog();
			lightPath.Dispose();
		}

		/// <summary>
		/// The dialog reads XmlConfiguration, so the pages and the light path are brought up to
		/// date first, as saveConfiguration does, but nothing is written to the server.
		/// </summary>
		private void menuItemCheckConfigurationLightPath_Click(object sender, EventArgs e)
		{
			PrepareSave(this.configTree.Nodes);
			ZENLELIO.MTB.Config.MTBConfigLightPath.UpdateConfiguration(this.XmlConfiguration, this.XMTBComponents);
			CheckConfigurationLightPath checkLightPath = new CheckConfigurationLightPath(XmlConfiguration);
			checkLightPath.ShowDialog();
			checkLightPath.Dispose();
		}

		private void menuItemCheckMTBIds_Click(object sender, EventArgs e)
		{
			CheckMTBIds lightPath = new CheckMTBIds(this.XMTBComponents);
			lightPath.ShowDialog();
			lightPath.Dispose();
		}

		private void menuItemCheckGetConfigurationNames_Click(object sender, EventArgs e)
		{
			CheckGetConfigurationNames lightPath = new CheckGetConfigurationNames(this.m_MTBConfiguration);
			lightPath.ShowDialog();
			lightPath.Dispose();
		}

		private void exit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The user component dialogs all follow one pattern: on OK the catalogue and the user
		/// components are reloaded from the server, and the component list is rebuilt, bypassing
		/// the cache, so new entries appear.
		/// </summary>
		private void optionsUserReflectors_Click(object sender, System.EventArgs e)
		{
			NewReflector newReflector = new NewReflector(m_MTBConfiguration, XmlConfiguration, XMTBComponents);
			if(newReflector.ShowDialog() == DialogResult.OK)
			{
				// The dialog's changes reach the list only through this reload of the server
				// catalogue.
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newReflector.Dispose();
		}


		private void OptionsUserExcEmFilters_Click( object sender, System.EventArgs e )
		{
			NewExcitationEmissionFilter newExcEmFilter = new NewExcitationEmissionFilter( m_MTBConfiguration, XmlConfiguration);
			if ( newExcEmFilter.ShowDialog() == DialogResult.OK)
			{
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newExcEmFilter.Dispose();
		}

		private void OptionsUserSpectralInfluencers_Click(object sender, System.EventArgs e)
		{
			NewSpectralInfluencer newSpectralInfluencer = new NewSpectralInfluencer(m_MTBConfiguration, XmlConfiguration);
			if (newSpectralInfluencer.ShowDialog() == DialogResult.OK)
			{
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newSpectralInfluencer.Dispose();
		}

		private void optionsUserDualCameraSplitter_Click(object sender, EventArgs e)
		{
			NewDualCameraSplitter newDualCameraSplitter = new NewDualCameraSplitter(m_MTBConfiguration, XmlConfiguration);
			if (newDualCameraSplitter.ShowDialog() == DialogResult.OK)
			{
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newDualCameraSplitter.Dispose();
		}

		private void optionsUserGreyFilter_Click(object sender, EventArgs e)
		{
			NewGreyFilter newGreyFilter = new NewGreyFilter(m_MTBConfiguration, XmlConfiguration);
			if (newGreyFilter.ShowDialog() == DialogResult.OK)
			{
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newGreyFilter.Dispose();
		}


		private void optionsUserPiezoFocus_Click(object sender, System.EventArgs e)
		{
			NewPiezoFocus newPiezoFocus = new NewPiezoFocus(m_MTBConfiguration, XmlConfiguration);
			if(newPiezoFocus.ShowDialog() == DialogResult.OK)
			{
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newPiezoFocus.Dispose();
		}

		private void OptionsUserAuroxFilterSet_Click(object sender, EventArgs e)
		{
			NewAuroxFilterSet newAuroxFilterSet = new NewAuroxFilterSet(m_MTBConfiguration, XmlConfiguration);
			if (newAuroxFilterSet.ShowDialog() == DialogResult.OK)
			{
				this.LoadMTBComponents();
				this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
				this.UpdateComponentList(false);
			}
			newAuroxFilterSet.Dispose();
		}

		private void optionsEditAOTFData_Click(object sender, System.EventArgs e)
		{
			// Unlike the other user component dialogs, this one reloads the catalogue and the user
			// components on OK but leaves the component list as it is.
			EditAOTFData editAOTf = new EditAOTFData(m_MTBConfiguration, XmlConfiguration);
			 if (editAOTf.ShowDialog() == DialogResult.OK)
			 {
				 this.LoadMTBComponents();
				 this.XmlUserComponents.LoadXml(m_MTBConfiguration.ReadUserComponents());
			 }
			 editAOTf.Dispose();
		}

		/// <summary>
		/// Export requires a selection under a PropConfiguration root; delete depends on the
		/// selected page's mayBeDeleted.
		/// </summary>
		private void menuFile_Popup(object sender, System.EventArgs e)
		{
			this.FileExportConfiguration.Enabled = this.IsSetConfigurationActiveAllowed();
			this.fileDeleteConfiguration.Enabled = this.IsDeleteAllowed();
		}

		private void menuOptions_Popup(object sender, System.EventArgs e)
		{
			this.optionsSetConfigurationActive.Enabled = this.IsSetConfigurationActiveAllowed();
		}

		/// <summary>
		/// Replaces catalogue files on the server with newer ones chosen by the user. Each file may
		/// be gzip-compressed. It must contain MTBComponents/FileVersion and FileName, and it is
		/// written only if its version is higher than the server's. Errors are reported per file,
		/// and the catalogue is reloaded if at least one file was written.
		/// </summary>
		private void fileUpdateComponentsLists_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog importDialog = new System.Windows.Forms.OpenFileDialog();
			importDialog.Filter = MTBConfigResource.GetResString("UpdateComponentListFilter");
			importDialog.FilterIndex = 1;
			importDialog.Multiselect = true;
			importDialog.RestoreDirectory = true;
			importDialog.Title = MTBConfigResource.GetResString("UpdateComponentList");
			if(importDialog.ShowDialog() == DialogResult.OK)
			{
				Cursor.Current = Cursors.WaitCursor;
				bool updated = false;
				foreach(String fileName in importDialog.FileNames)
				{
					XmlDocument xml = new XmlDocument();
					// With no resolver, external DTDs and entities referenced by the file are not
					// fetched.
					xml.XmlResolver = null;
					try
					{
						using (FileStream inStream = new FileStream(fileName, FileMode.Open))
						{
							using (System.IO.Compression.GZipStream unzipStream = new System.IO.Compression.GZipStream(inStream, System.IO.Compression.CompressionMode.Decompress))
							{
								// Only names ending in lowercase .gz are read through the
								// decompressor; any other file is read from the raw stream.
								if (fileName.EndsWith(".gz"))
								{
									xml.Load(unzipStream);
								}
								else
								{
									xml.Load(inStream);
								}
							}
						}
						// Both elements are required; a file without them is rejected as not being
						// a component file.
						XmlNode xfileversion = xml.SelectSingleNode("/MTBComponents/FileVersion");
						XmlNode xfilename = xml.SelectSingleNode("/MTBComponents/FileName");

						if (xfileversion == null || xfilename == null)
						{
							throw new Exception(string.Format(MTBConfigResource.GetResString("Exception.WrongComponentFile"), fileName));
						}

						// The server keeps the file under its FileName plus .xml, and versions are
						// compared per file name.
						int currentVersion = m_MTBConfiguration.GetComponentsFileVersion(xfilename.InnerText + ".xml");
						// Equal versions are rejected as well: with version 12 on the server, a
						// file of version 12 is refused and one of version 13 is written. The
						// version is parsed with the invariant culture.
						if(int.Parse(xfileversion.InnerText, CultureInfo.InvariantCulture) <= currentVersion)
						{
							throw new Exception(string.Format(MTBConfigResource.GetResString("Exception.OldComponentFile"), fileName));
						}
						m_MTBConfiguration.WriteComponentsFile(xml.OuterXml, xfilename.InnerText + ".xml");
						updated = true;
					}
					catch (Exception ex)
					{
						ErrorMessageBox.Show(ex);
					}
				}
				// The catalogue is reloaded once after all files are processed, not after each
				// file.
				if(updated == true)
				{
					LoadMTBComponents();
					UpdateComponentList(false);
				}
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// True when the selected node's root carries a PropConfiguration page; false when nothing
		/// is selected.
		/// </summary>
		private bool IsSetConfigurationActiveAllowed()
		{
			TreeNode n = this.configTree.SelectedNode;
			// Climbs to the root, because any node inside a configuration counts as selecting that
			// configuration.
			while (n != null && n.Parent != null)
			{
				n = n.Parent;
			}

			if (n == null)
			{
				return false;
			}
			else
			{
				// The test is on the page type, not on the node text.
				return n.Tag is PropConfiguration;
			}
		}

		/// <summary>
		/// Any failure, such as no selection or a Tag that is not a property page, counts as not
		/// deletable.
		/// </summary>
		private bool IsDeleteAllowed()
		{
			try
			{
				// The page decides whether its node may be deleted.
				return ((IPropertyPage)this.configTree.SelectedNode.Tag).mayBeDeleted;
			}
			catch(Exception)
			{}
			return false;
		}

		/// <summary>
		/// Allows an update only for a selected node that has descendants and lies inside a Device
		/// element not marked Active="false".
		/// </summary>
		private bool IsUpdateConfigurationAllowed()
		{
			TreeNode configTreeNode = this.configTree.SelectedNode;
			if (configTreeNode == null)
			{
				return false;
			}
			// GetNodeCount(true) counts all descendants, so any node with at least one child
			// passes this test.
			if (configTreeNode.GetNodeCount(true) == 0)
			{
				return false;
			}

			XmlNode parentNode = ((PropBase)(configTreeNode.Tag)).configurationXmlNode;
			// Walks up the XML to the nearest enclosing Device element; a node outside any Device
			// is refused.
			while (parentNode != null && parentNode.Name != "Device")
			{
				parentNode = parentNode.ParentNode;
			}

			if (parentNode == null)
			{
				return false;
			}

			// A missing Active attribute counts as active; only the exact text false disables the
			// update.
			if (parentNode.Attributes["Active"] != null && parentNode.Attributes["Active"].InnerText == "false")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Enables context menu entries for the node the menu opened on. configTree_MouseDown has
		/// already moved the selection there on a right click.
		/// </summary>
		private void contextMenu_configTree_Popup(object sender, System.EventArgs e)
		{
			if(this.IsSetConfigurationActiveAllowed())
			{
				this.setConfigurationActive.Enabled = true;
				this.exportConfiguration.Enabled = true;
				this.WriteConfigurationToHardware.Enabled = true;
				this.AutoConfig.Enabled = true;
			}
			else
			{
                this.setConfigurationActive.Enabled = false;
				this.exportConfiguration.Enabled = false;
				this.WriteConfigurationToHardware.Enabled = false;
				this.AutoConfig.Enabled = false;
			}

			this.deleteNode.Enabled = this.IsDeleteAllowed();
			// This last assignment overrides the value set above, so AutoConfig depends only on
			// IsUpdateConfigurationAllowed.
			this.AutoConfig.Enabled = IsUpdateConfigurationAllowed();
		}

		/// <summary>
		/// Hands the write to the root's configuration page, as if its write button had been
		/// clicked; the menu entry is enabled only under a PropConfiguration root.
		/// </summary>
		private void WriteConfigurationToHardware_Click(object sender, System.EventArgs e)
		{
			TreeNode n = this.configTree.SelectedNode;
			
			//Get the root node anyway ...
			while(n != null && n.Parent != null)
			{
				// The root is reached whatever node inside the configuration is selected.
				n = n.Parent;
			}

			if(n == null)
			{
				return;
			}

			((PropConfiguration)n.Tag).buttonWriteConfig_Click(null, null);
		}

		/// <summary>
		/// Makes the configuration containing the selected node the active one: the old active root
		/// is grayed and gets the normal icon, and the new root is marked and its name stored in
		/// the XML. The tree must have a selection.
		/// </summary>
		public void SetConfigurationActive_Click(object sender, System.EventArgs e)
		{
			string ActiveConfigName = GetActiveConfigurationName();
			TreeNode oldActiveConfig = null;

			// The old active root is found by comparing node text with the stored active name.
			foreach(TreeNode node in this.configTree.Nodes)
			{
				if(node.Text == ActiveConfigName)
				{
					oldActiveConfig = node;
					break;
				}
			}

			// Any node inside a configuration selects its root.
			TreeNode SelectedRoot = this.configTree.SelectedNode;
			while (SelectedRoot.Parent != null)
			{
				SelectedRoot = SelectedRoot.Parent;
			}

			// Selecting the already active configuration changes nothing.
			if (SelectedRoot == oldActiveConfig)
			{
				return;
			}

			// The old root may be missing, for example when the stored name matches no root.
			if(oldActiveConfig != null)
			{
				SetConfigTreeForeColor(oldActiveConfig, ConfigForeColor);
				oldActiveConfig.ImageIndex = this.ConfigurationImageIndex;
				oldActiveConfig.SelectedImageIndex = this.ConfigurationSelectedImageIndex;
			}

			// SetActiveConfiguration also writes the new name into ActiveConfiguration.
			SetActiveConfiguration(SelectedRoot);
		}

		private void newConfiguration_Click(object sender, System.EventArgs e)
		{
			AddNewConfiguration(this.GetNewConfigurationName());
		}

		/// <summary>
		/// Adds an empty configuration with default components and makes it active in both
		/// branches: directly when no configuration is active, and through
		/// SetConfigurationActive_Click otherwise. Returns the new root.
		/// </summary>
		public TreeNode AddNewConfiguration(string newConfigName)
		{
			Cursor.Current = Cursors.WaitCursor;

			TreeNode n = null;
		
			// An empty active name means this is the first configuration or the active one was
			// deleted.
			if(this.GetActiveConfigurationName().Length == 0)
			{
				n = InsertNode(this.XmlConfiguration, newConfigName, "", this.configTree.Nodes, "", 0, "Configuration.Active");
				this.XmlConfiguration["MTBConfigurations"]["ActiveConfiguration"].InnerXml = newConfigName;
				SetActiveConfigurationView(n);
			}
			else
			{
				// The new root is gray until SetConfigurationActive_Click, which needs it
				// selected, marks it active.
				n = InsertNode(this.XmlConfiguration, newConfigName, "", this.configTree.Nodes, "", 0, "Configuration");
				SetConfigTreeForeColor(n, ConfigForeColor);
				this.configTree.SelectedNode = n;
				// Called with nulls only to reuse the activation logic; the handler does not read
				// its arguments.
				this.SetConfigurationActive_Click(null, null);
			}

			Cursor.Current = Cursors.Default;

			return n;
		}

		/// <summary>
		/// Exports the configuration that contains the selected node into an MTB2004Export file.
		/// The file holds the configuration element plus every user component, laser line set and
		/// microscope manager setting that the configuration refers to, so it can be imported on
		/// another system.
		/// </summary>
		private void exportConfiguration_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.SaveFileDialog exportDialog = new System.Windows.Forms.SaveFileDialog();
			exportDialog.Filter = MTBConfigResource.GetResString("ExportFilter");
			exportDialog.FilterIndex = 1;
			exportDialog.RestoreDirectory = true;
			exportDialog.Title = MTBConfigResource.GetResString("ExportConfiguration");

			// The export always covers the whole configuration, whatever node inside it is
			// selected; the suggested file name is the root's text with the .mtb extension.
			TreeNode node = this.configTree.SelectedNode;
			while(node.Parent != null)
				node = node.Parent;

			exportDialog.FileName = node.Text + ".mtb";

			if(exportDialog.ShowDialog() == DialogResult.OK)
			{
				// The root element records the exporting program version in its Version attribute.
				XmlDocument xmlExport = new XmlDocument();
				xmlExport.LoadXml(
					"<?xml version='1.0' encoding='utf-8'?>" + 
					"<MTB2004Export Version='" + Application.ProductVersion.ToString() + "'/>"
					);

				// The configuration element is copied into the export document with all its
				// descendants.
				XmlNode configurationNode = xmlExport.ImportNode(((IPropertyPage)node.Tag).configurationXmlNode, true);
				xmlExport.DocumentElement.AppendChild(configurationNode);

				// Every element with a Name attribute is checked against the user components, so
				// any user component used anywhere in the configuration travels with it.
				XmlNodeList userCompNodes = configurationNode.SelectNodes(".//node()[@Name]");
				if (userCompNodes != null)
				{
					for (int i = 0; i < userCompNodes.Count; i++)
					{
						string nodeName = MTBConfigUtil.GetInnerText(userCompNodes[i].Attributes["Name"]);
						// The leading // makes the search span the whole user components document,
						// not only its Nodes element.
						XmlNode userCompNode = this.XmlUserComponents["UserComponents"]["Nodes"].SelectSingleNode("//Node[@Name = '" + nodeName + "']");
						if (userCompNode != null)
						{
							XmlNode ucn = xmlExport.ImportNode(userCompNode, true);
							xmlExport.DocumentElement.AppendChild(ucn);
						}
					}
				}

				// The whole LaserLines set is exported if the configuration contains at least one
				// LaserLines element.
				XmlNodeList lasers = configurationNode.SelectNodes(".//LaserLines");
				if (lasers != null && lasers.Count > 0)
				{
					XmlNode laserLines = this.XmlUserComponents["UserComponents"]["LaserLines"];
					if (laserLines != null)
					{
						XmlNode ucn = xmlExport.ImportNode(laserLines, true);
						xmlExport.DocumentElement.AppendChild(ucn);
					}
				}

				// Microscope manager settings are exported only if an
				// MTBActiveConfigurationInclude element has a Parent attribute containing that
				// settings name.
				XmlNodeList microscopeManager = configurationNode.SelectNodes(".//MTBActiveConfigurationInclude [contains(@Parent, 'Settings_Vitro.MicroscopeManager')]");
				if (microscopeManager != null && microscopeManager.Count > 0)
				{
					XmlNode laserLines = this.XmlUserComponents["UserComponents"]["Settings_Vitro.MicroscopeManager"];
					if (laserLines != null)
					{
						XmlNode ucn = xmlExport.ImportNode(laserLines, true);
						xmlExport.DocumentElement.AppendChild(ucn);
					}
				}

				xmlExport.Save(exportDialog.FileName);
			}
		}

		/// <summary>
		/// Imports an MTB2004Export file. User components, laser lines and microscope manager
		/// settings not yet present are added and written to the server. Then the configuration is
		/// rebuilt through InitAddConfiguration, unless its name is already used.
		/// </summary>
		private void importConfiguration_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog importDialog = new System.Windows.Forms.OpenFileDialog();
			importDialog.Filter = MTBConfigResource.GetResString("ExportFilter");
			importDialog.FilterIndex = 1;
			importDialog.RestoreDirectory = true;
			importDialog.Title = MTBConfigResource.GetResString("ImportConfiguration");

			if(importDialog.ShowDialog() == DialogResult.OK)
			{
				XmlDocument xmlImport = new XmlDocument();
				// With no resolver, external DTDs and entities in the file are not fetched.
				xmlImport.XmlResolver = null;
				xmlImport.Load(importDialog.FileName);

				// Files without the export root element are rejected before anything is changed.
				XmlNode exportNode = xmlImport.SelectSingleNode("/MTB2004Export");
				if(exportNode == null)
				{
					ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.WrongImportFile")));
					return;
				}

				// import reflectors, etc...
				XmlNodeList userCompNodeList = exportNode.SelectNodes("//Node");
				foreach(XmlNode userCompNodeExport in userCompNodeList)
				{
					string nodeName = MTBConfigUtil.GetInnerText(userCompNodeExport.Attributes["Name"]);
					// A user component whose name already exists is kept as it is; the imported
					// copy is ignored.
					XmlNode userCompNodeTest = this.XmlUserComponents["UserComponents"]["Nodes"].SelectSingleNode(".//Node[@Name = '" + nodeName + "']");
					if(userCompNodeTest == null)
					{
						userCompNodeTest = XmlUserComponents.ImportNode(userCompNodeExport, true);
						this.XmlUserComponents["UserComponents"]["Nodes"].AppendChild(userCompNodeTest);
						m_MTBConfiguration.WriteUserComponents(this.XmlUserComponents.OuterXml);
					}
				}

				// Laser lines and microscope manager settings are imported only when no set exists
				// yet; an existing set is never replaced or merged.
				XmlNode exportLaserLines = exportNode["LaserLines"];
				if (exportLaserLines != null)
				{
					XmlNode userCompNode = this.XmlUserComponents["UserComponents"]["LaserLines"];
					if (userCompNode == null)
					{
						userCompNode = XmlUserComponents.ImportNode(exportLaserLines, true);
						this.XmlUserComponents["UserComponents"].AppendChild(userCompNode);
						m_MTBConfiguration.WriteUserComponents(this.XmlUserComponents.OuterXml);
					}
				}

				XmlNode exportMicroscopeManager = exportNode["Settings_Vitro.MicroscopeManager"];
				if (exportMicroscopeManager != null)
				{
					XmlNode userCompNode = this.XmlUserComponents["UserComponents"]["Settings_Vitro.MicroscopeManager"];
					if (userCompNode == null)
					{
						userCompNode = XmlUserComponents.ImportNode(exportMicroscopeManager, true);
						this.XmlUserComponents["UserComponents"].AppendChild(userCompNode);
						m_MTBConfiguration.WriteUserComponents(this.XmlUserComponents.OuterXml);
					}
				}

				// The catalogue is reloaded when any user data was present, so the configuration
				// rebuilt below can find the imported components.
				if ((userCompNodeList != null && userCompNodeList.Count > 0) || (exportLaserLines != null) || (exportMicroscopeManager != null))
				{
					this.LoadMTBComponents();
				}

				XmlNode newConfigExport = exportNode["MTBConfiguration"];
				if(newConfigExport == null)
				{
					ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.WrongImportFile")));
					return;
				}
				// Configuration names are unique in the document; a clash aborts the import after
				// the user components have already been written.
				string newConfigName = newConfigExport.Attributes["Name"].InnerText;
				// The name is compared exactly, including case.
				if(this.XmlConfiguration.SelectSingleNode("/MTBConfigurations/MTBConfiguration[@Name='" + newConfigName + "']") != null)
				{
					ErrorMessageBox.Show(new Exception(string.Format(MTBConfigResource.GetResString("Exception.ConfigurationExists"), newConfigName)));
					return;
				}

				// import config and restore it
				InitAddConfiguration(newConfigExport, GetActiveConfigurationName());
			}
		}

		/* Recursivly delete the whole tree under "Slave"-Reference.
		 * The entry point is the Component or Device node the user wants to delete.
		 * All references ("Slave") to that node in the ParentNode need to be removed as well.
		*/
		private void DeleteSlaveNodes(XmlNode node)
		{
			// Every Slave reference under the node names a linked element by its text and ChildId.
			// The linked element is looked for among the node's siblings first, then among the
			// Device children of the parent's grandparent.
			XmlNodeList slaveNodeList = node.SelectNodes(".//Slave");
			foreach(XmlNode slaveNode in slaveNodeList)
			{
				// A match needs both the Name and the MyChildId, so elements that share a name but
				// fill different slots are told apart.
				XmlNode componentNode = node.ParentNode.SelectSingleNode("*[@Name='" + slaveNode.InnerText + "' and @MyChildId='" + slaveNode.Attributes["ChildId"].InnerText + "' ]");
				if(componentNode != null)
				{
					DeleteSlaveNodes(componentNode);
				}
				else
				{
					// The second lookup covers links from a component to a device, which are
					// stored in a separate list higher up.
					System.Xml.XmlNode deviceNode = node.ParentNode.SelectSingleNode("../../Device[@Name='" + slaveNode.InnerText + "' and @MyChildId='" + slaveNode.Attributes["ChildId"].InnerText + "' ]");
					if(deviceNode != null)
					{
						DeleteSlaveNodes(deviceNode);
					}
				}
			}
			// The node is removed only after everything it links to, so the recursion can still
			// navigate from it.
			node.ParentNode.RemoveChild(node);	//Finally we need to remove the entry point
		}

		/// <summary>
		/// Asks for confirmation, naming the selected node, before deleting.
		/// </summary>
		private void DeleteNode_Click(object sender, System.EventArgs e)
		{
			if(MessageBox.Show(string.Format(MTBConfigResource.GetResString("DeleteConfigurationOK"), this.configTree.SelectedNode.Text), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				DeleteTreeNode(this.configTree.SelectedNode);
			}
		}

		/// <summary>
		/// Removes a node from the XML and the tree. If it is the active configuration, another
		/// configuration is activated first. It also removes the Slave reference pointing at it and
		/// every element it links to. ReplaceNode uses this for the node being replaced.
		/// </summary>
		public void DeleteTreeNode(TreeNode nodeToDelete)
		{
			PropBase prop = (PropBase)nodeToDelete.Tag;

			string ActiveConfigName = GetActiveConfigurationName();

			// The match is by text against the stored active name.
			if(nodeToDelete.Text == ActiveConfigName)
			{
				// the active configuration will become empty
				// so we have to set an other config to be active

				bool NewActiveConfigSet = false;

				// The first other root with a PropConfiguration page becomes active; the root for
				// the whole document is skipped by the type test.
				foreach(TreeNode n in this.configTree.Nodes)
				{
					if((n != nodeToDelete) && (n.Tag is PropConfiguration))
					{
						this.configTree.SelectedNode = n;
						SetConfigurationActive_Click(null, null);
						NewActiveConfigSet = true;
						break;
					}
				}

				// With no other configuration left, the active name is cleared, so the next new
				// configuration becomes active directly.
				if (!NewActiveConfigSet)
				{
					this.XmlConfiguration["MTBConfigurations"]["ActiveConfiguration"].InnerXml = "";
				}
			}

			//Delete Slave entry in Parent node
			string nodeToDeleteName = prop.configurationXmlNode.Attributes["Name"].InnerText;
			// The element must carry Name and MyChildId attributes; together they identify the
			// Slave reference that points at it.
			string nodeToDeleteMyId = prop.configurationXmlNode.Attributes["MyChildId"].InnerText;
			// The reference is searched for in the whole enclosing configuration, not only in the
			// direct parent.
			XmlNode parentSlaveReference =
				prop.configurationXmlNode.ParentNode.SelectSingleNode("ancestor::MTBConfiguration//Slave[text()='" +	nodeToDeleteName +	"' and @ChildId='" + nodeToDeleteMyId + "']");
			if (parentSlaveReference != null) 
			{
				parentSlaveReference.ParentNode.RemoveChild(parentSlaveReference);
			}
			// DeleteSlaveNodes also removes the element itself, after its linked elements.
			DeleteSlaveNodes(prop.configurationXmlNode);
			// The tree node goes last, after the XML it was bound to has been removed.
			nodeToDelete.Remove();
		}

		/// <summary>
		/// Scans hardware to update the selected part of the configuration. It opens a port for the
		/// Device containing the selection and for every active, non-simulated device in the same
		/// Devices list, then hands all ports to the auto-configuration scan.
		/// </summary>
		private void AutoConfig_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			TreeNode node = this.configTree.SelectedNode;

			if (node == null)
			{
				Cursor.Current = Cursors.Default;
				return;
			}

			try
			{
				short ClosePolicy;
				// A fresh cache is used for this scan, separate from the one created at startup.
				MTBConfigCanServerCache cache = new MTBConfigCanServerCache();

				Collection<AutoConfigConnection> serialPorts = new Collection<AutoConfigConnection>();

				XmlNode configTreeNode = ((PropBase)(node.Tag)).configurationXmlNode;
				// ancestor-or-self finds the Device element when the selected node is a device
				// itself or lies inside one.
				XmlNode devNode = configTreeNode.SelectSingleNode("ancestor-or-self::Device");

				// Failing to open this first port ends the command with an error; failures on the
				// other devices below are skipped.
				BelbeNia.IPort serialPort = cache.GetPort(devNode, out ClosePolicy);
				serialPorts.Add(new AutoConfigConnection(serialPort, ClosePolicy));

				int baseIndex = 0;
				// Only devices that are not marked Active="false" and whose SimulationMode element
				// is false are scanned; if there are none, the command ends without scanning.
				XmlNodeList deviceNodes = configTreeNode.SelectNodes("ancestor-or-self::Devices/Device[not(@Active='false') and SimulationMode='false']");
				if(deviceNodes.Count == 0)
				{
					Cursor.Current = Cursors.Default;
					return;
				}

				// These ports are added after the first one, so the device containing the
				// selection is always at the start of the list.
				foreach (XmlNode devNodeCache in deviceNodes)
				{
					try
					{
						serialPort = cache.GetPort(devNodeCache, out ClosePolicy);
						serialPorts.Add(new AutoConfigConnection(serialPort, ClosePolicy));
					}
					catch (Exception) { }
				}

				// The scan starts at the selected node with base index 0.
				MTBConfigAutoConfig.Scan(node, serialPorts, baseIndex, this, true);
			}
			catch (Exception ex)
			{
				ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.UpdateConfigFailed"), ex));
			}

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Starts a copy drag carrying the list item; the tree's drag handlers check and accept it.
		/// </summary>
		private void compList_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// The ListViewItem itself is the drag data, so the handlers read its tag for the
			// catalogue name and type.
			this.DoDragDrop(e.Item, System.Windows.Forms.DragDropEffects.Copy);
		}

		private void configTree_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = System.Windows.Forms.DragDropEffects.Copy;
		}

		/// <summary>
		/// Replaces the tree node under the drop point with the dragged component.
		/// configTree_DragOver has already refused types the slot does not allow; ReplaceIsAllowed
		/// still checks the combination rules and explains a refusal.
		/// </summary>
		private void configTree_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only list items dragged from this form are accepted.
			if(e.Data.GetDataPresent("System.Windows.Forms.ListViewItem", false))
			{
				ListViewItem lvi = (ListViewItem)e.Data.GetData("System.Windows.Forms.ListViewItem");
				TreeView tv = (TreeView)sender;

				Point location = tv.PointToClient(new Point(e.X, e.Y));
				TreeNode destinationNode = tv.GetNodeAt(location);
				string newNode = ((MTBConfigCompListTag)lvi.Tag).Id;

				// Replacement runs inside BeginUpdate and EndUpdate so the tree is repainted once.
				if(ReplaceIsAllowed(destinationNode, newNode, false))
				{
					this.configTree.BeginUpdate();
					ReplaceNode(destinationNode, newNode);
					this.configTree.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Shows a copy cursor only when the slot under the pointer accepts the dragged component's
		/// type. Items that need a dialog are always refused.
		/// </summary>
		private void configTree_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent("System.Windows.Forms.ListViewItem", false))
			{
				ListViewItem lvi = (ListViewItem)e.Data.GetData("System.Windows.Forms.ListViewItem");
				TreeView tv = (TreeView)sender;

				Point location = tv.PointToClient(new Point(e.X, e.Y));
				TreeNode destinationNode = tv.GetNodeAt(location);

				// Components with a DialogClass are refused here, so they can only be added
				// through the button or a double-click.
				if (((MTBConfigCompListTag)lvi.Tag).DialogClass != null)
				{
					e.Effect = DragDropEffects.None;
				}
				else
				{
					// The parent page decides whether the slot, given by the destination's child
					// ID, accepts the dragged type.
					if (((IHierarchy)destinationNode.Parent.Tag).HasChildType(((IHierarchy)destinationNode.Tag).myChildId, ((MTBConfigCompListTag)lvi.Tag).Type))
					{
						e.Effect = DragDropEffects.Copy;
					}
					else
					{
						e.Effect = DragDropEffects.None;
					}
				}
			}
		}

		/// <summary>
		/// Reads the stored name; an empty text means no configuration is active.
		/// </summary>
		public string GetActiveConfigurationName()
		{
			return this.XmlConfiguration["MTBConfigurations"]["ActiveConfiguration"].InnerText;
		}

		/// <summary>
		/// Finds the root whose text equals the stored active name, or null if none matches.
		/// </summary>
		public TreeNode GetActiveConfiguration()
		{
			string activeName = GetActiveConfigurationName();

			foreach(TreeNode node in this.configTree.Nodes)
			{
				if(node.Text == activeName)
				{
					return node;
				}
			}

			return null;
		}

		/// <summary>
		/// Records the tree state so it can be restored by position after the next reload.
		/// </summary>
		private void SaveConfigTreeSettings()
		{
			m_ConfigTreeSettings = new Queue();
			SaveConfigTreeNodeSettings(this.configTree.Nodes, m_ConfigTreeSettings);
		}

		/// <summary>
		/// Writes one byte per node in pre-order: bit value 1 means expanded and 2 means selected.
		/// An expanded, selected node therefore stores 3.
		/// </summary>
		private void SaveConfigTreeNodeSettings(TreeNodeCollection nodes, Queue queue)
		{
			foreach(TreeNode childNode in nodes)
			{
				// The two flags are added, which equals OR-ing them because they use different
				// bits.
				byte settings = (byte)((childNode.IsExpanded ? 1 : 0) +
							           (childNode.IsSelected ? 2 : 0));
                queue.Enqueue(settings);
				this.SaveConfigTreeNodeSettings(childNode.Nodes, queue);
			}
		}

		/// <summary>
		/// Applies the recorded state once and drops it.
		/// </summary>
		private void RestoreConfigTreeSettings()
		{
			if(m_ConfigTreeSettings != null)
			{
				RestoreConfigTreeNodeSettings(this.configTree.Nodes, m_ConfigTreeSettings);
				// Dropped after use, so later reloads without Apply keep their default expansion.
				m_ConfigTreeSettings = null;
			}
		}

		/// <summary>
		/// Reads the bytes in the same pre-order as they were recorded, so node states line up only
		/// if the rebuilt tree has the same shape. When the queue runs out, the remaining nodes are
		/// left as they are.
		/// </summary>
		private void RestoreConfigTreeNodeSettings(TreeNodeCollection nodes, Queue queue)
		{
			foreach(TreeNode childNode in nodes)
			{
				// A node's byte is consumed before its children's, matching the order of
				// SaveConfigTreeNodeSettings.
				if(queue.Count > 0)
				{
					byte b = (byte)queue.Dequeue();
					if ((b & 1) == 1)
					{
						childNode.Expand();
					}
					if ((b & 2) == 2)
					{
						childNode.TreeView.SelectedNode = childNode;
					}
					this.RestoreConfigTreeNodeSettings(childNode.Nodes, queue);
				}
			}
		}

		/// <summary>
		/// Shows a configuration as active: the root and its direct children are expanded, the root
		/// is selected, and the whole subtree is drawn in the active colour.
		/// </summary>
		public void SetActiveConfigurationView(TreeNode n)
		{
			n.Expand();

			// Only one level below the root is expanded; deeper nodes keep their state.
			foreach(object o in n.Nodes)
			{
				((TreeNode)o).Expand();
			}

			this.configTree.SelectedNode = n;
			SetConfigTreeForeColor(n, ActiveConfigForeColor);
		}

		/// <summary>
		/// Looks up the active configuration icon in the catalogue on first use. GetIconID returns
		/// 0 when the icon is missing, and 0 is kept, so the lookup is not repeated.
		/// </summary>
		private int ActiveConfigurationImageIndex
		{
			get
			{
				// Only the initial -1 triggers a lookup.
				if(this.m_ActiveConfigurationImageIndex < 0)
				{
					this.m_ActiveConfigurationImageIndex = this.GetIconID("ActiveConfiguration");
				}
				return this.m_ActiveConfigurationImageIndex;
			}
		}

		private int ActiveConfigurationSelectedImageIndex
		{
			get
			{
				return this.ActiveConfigurationImageIndex;
			}
		}

		private int ConfigurationImageIndex
		{
			get
			{
				if(this.m_ConfigurationImageIndex < 0)
				{
					this.m_ConfigurationImageIndex = this.GetIconID("Config");
				}
				return this.m_ConfigurationImageIndex;
			}
		}

		private int ConfigurationSelectedImageIndex
		{
			get
			{
				return this.ConfigurationImageIndex;
			}
		}

		/// <summary>
		/// Marks a root as the active configuration: view, icon and the ActiveConfiguration text.
		/// The caller must reset the previous active root itself, as SetConfigurationActive_Click
		/// does.
		/// </summary>
		public void SetActiveConfiguration(TreeNode n)
		{
			SetActiveConfigurationView(n);

			n.ImageIndex = ActiveConfigurationImageIndex;
			n.SelectedImageIndex = ActiveConfigurationSelectedImageIndex;

			// The node text is the configuration name, so renaming a root would break this link.
			this.XmlConfiguration["MTBConfigurations"]["ActiveConfiguration"].InnerText = n.Text;
		}

		/// <summary>
		/// Sets the colour on the node and, recursively, on every descendant.
		/// </summary>
		private void SetConfigTreeForeColor(TreeNode n, Color col)
		{
			n.ForeColor = col;
			foreach(TreeNode child in n.Nodes)
			{
				SetConfigTreeForeColor(child, col);
			}
		}

		/// <summary>
		/// Returns the localized base name followed by the lowest number from 1 upward not used by
		/// any configuration. For example, if the base name with 1 exists and the one with 2 does
		/// not, it returns the base name with 2; no separator is inserted.
		/// </summary>
		public string GetNewConfigurationName()
		{
			string newConfigurationName;
			int i = 1;
			string configName = MTBConfigResource.GetComponentName("New Configuration");

			do
			{
				// Numbers use the invariant culture, so the result does not depend on regional
				// settings.
				newConfigurationName = configName + i.ToString(CultureInfo.InvariantCulture);
				i++;
			}
			while(XmlConfiguration.SelectSingleNode("/MTBConfigurations/MTBConfiguration[@Name='" + newConfigurationName + "']") != null);

			return newConfigurationName;
		}

		/// <summary>
		/// Creates the XML for one catalogue component under destinationNode and returns its main
		/// element. The catalogue Node's Configuration element gives the template, and its Parent
		/// attribute gives the XPath, relative to destinationNode, of the element that receives the
		/// copy. Slave links and the linked templates are created too.
		/// </summary>
		private XmlNode InsertNodeXmlElement(XmlNode destinationNode, string newNodeName, int childId)
		{
			bool isPropertyNode = false;
			string xpath = "/MTBComponents/Nodes/Node[@Name='" + newNodeName + "']/Configuration";
			XPathNavigator newNode = this.XMTBComponents.SelectSingleNode(xpath);

			if (newNode == null)
			{
				throw new Exception(string.Format(MTBConfigResource.GetResString("Exception.NodeNotFound"), newNodeName));
			}

			//we are going to add the new component to tcis destNode:
			string destNode = newNode.GetAttribute("Parent", "");

			// With CreateSlaveLink, a Slave reference naming the new component and its child ID is
			// added to destinationNode itself, while the component element goes to the Parent
			// target.
			if(newNode.GetAttribute("CreateSlaveLink", "") == "true")
			{
				XmlNode slavenode = 
					XmlConfiguration.CreateElement("Slave");
				
				slavenode.InnerText = newNodeName;

				XmlAttribute slaveattribute =
					XmlConfiguration.CreateAttribute("ChildId");
				slaveattribute.InnerText = childId.ToString(System.Globalization.CultureInfo.InvariantCulture);
				slavenode.Attributes.Append(slaveattribute);
				
				// Without OwnPropDevice, the new element is treated as sharing its parent device's
				// connection settings, which are copied further below.
				if(newNode.GetAttribute("OwnPropDevice", "") == "true")
				{
					XmlAttribute ownPropDeviceAttribute =
						XmlConfiguration.CreateAttribute("OwnPropDevice");
					ownPropDeviceAttribute.InnerText = "true";
					slavenode.Attributes.Append(ownPropDeviceAttribute);
				}
				else
				{
					// The flag takes effect only if the added element turns out to be a Device.
					isPropertyNode = true;
				}

				destinationNode.AppendChild(slavenode);
			}

			// The Parent XPath is evaluated relative to destinationNode; if it selects nothing,
			// the append below throws.
			XmlNode dstNode = destinationNode.SelectSingleNode(destNode);
			xpath += "/child::node()";
			XPathNavigator nav = this.XMTBComponents.SelectSingleNode(xpath);
			// The first child of the template is copied into the configuration document with its
			// whole subtree, through ReadNode.
			XmlNode addedNode = dstNode.AppendChild(XmlConfiguration.ReadNode(nav.ReadSubtree()));

			// Each Slave in the template names, by text and ChildId, another template element
			// under the same Configuration that must be created beside it.
			XPathNodeIterator children = nav.SelectChildren("Slave", "");
			while(children.MoveNext())
			{
				// The linked template must match both Name and MyChildId, as DeleteSlaveNodes
				// expects when it removes the elements again.
				XPathNavigator mainnav = this.XMTBComponents.SelectSingleNode(xpath + "[@Name='" + children.Current.Value + "' and @MyChildId='" + children.Current.GetAttribute("ChildId", "") + "']");
				dstNode.AppendChild(XmlConfiguration.ReadNode(mainnav.ReadSubtree()));
			}

			// copy property info from property node if devices are equal
			if (isPropertyNode && addedNode.Name == "Device")
			{
				// Walks up from destinationNode to the nearest enclosing Device, whose connection
				// settings the new device takes over.
				XmlNode parent = destinationNode;

				while (parent != null && parent.Name != "Device")
				{
					parent = parent.ParentNode;
				}

				// Port type, number, baud or address, RTS/CTS and CAN connection are copied as
				// attributes, so the new device talks over the same connection as its parent.
				MTBConfigUtil.SetAttribute(addedNode, "PortType", MTBConfigUtil.GetInnerText(parent.Attributes["PortType"]));
				MTBConfigUtil.SetAttribute(addedNode, "PortNo", MTBConfigUtil.GetInnerText(parent.Attributes["PortNo"]));
				MTBConfigUtil.SetAttribute(addedNode, "PortBaudAddr", MTBConfigUtil.GetInnerText(parent.Attributes["PortBaudAddr"]));
				MTBConfigUtil.SetAttribute(addedNode, "RTSCTS", MTBConfigUtil.GetInnerText(parent.Attributes["RTSCTS"]));
				MTBConfigUtil.SetAttribute(addedNode, "CANConnection", MTBConfigUtil.GetInnerText(parent.Attributes["CANConnection"]));
				// The simulation setting is copied as element text, unlike the connection
				// attributes above.
				addedNode["SimulationMode"].InnerText = parent["SimulationMode"].InnerText;
			}

			return addedNode;
		}

		/// <summary>
		/// Inserts a component by its catalogue name with no type override and no saved pattern, so
		/// all child slots get their default components.
		/// </summary>
		private TreeNode InsertNode(XmlNode destinationNode, string newNodeName, string newNodePrefix,
			TreeNodeCollection configParent, string position, int childId)
		{
			return InsertNode(destinationNode, newNodeName, newNodePrefix, configParent, position, childId, null, null);
		}

		/// <summary>
		/// Inserts a component built from the catalogue node newNodeType but named newNodeName,
		/// without a saved pattern.
		/// </summary>
		private TreeNode InsertNode(XmlNode destinationNode, string newNodeName, string newNodePrefix,
			TreeNodeCollection configParent, string position, int childId, string newNodeType)
		{
			return InsertNode(destinationNode, newNodeName, newNodePrefix, configParent, position, childId, newNodeType, null);
		}

		/// <summary>
		/// Creates a component's XML and tree node, then fills each of its child slots recursively.
		/// The component for a slot comes from the saved pattern if one matches, otherwise from the
		/// slot's default, otherwise from the first catalogue node of the slot's first allowed
		/// type. init runs on each page after its children exist.
		/// </summary>
		private TreeNode InsertNode(XmlNode destinationNode, string newNodeName, string newNodePrefix,
			TreeNodeCollection configParent, string position, int childId, string newNodeType, XmlNode pattern)
		{
			XmlNode configXmlNode;
			// With a type override, the element is built from the type's catalogue entry and its
			// Name attribute is replaced, which is how configurations get user-chosen names.
			if (newNodeType == null)
			{
				configXmlNode = InsertNodeXmlElement(destinationNode, newNodeName, childId);
			}
			else
			{
				configXmlNode = InsertNodeXmlElement(destinationNode, newNodeType, childId);
				configXmlNode.Attributes["Name"].InnerText = newNodeName;
			}

			// MyChildId records the slot this element fills; RestoreConfig, FindPatternNode and
			// DeleteTreeNode rely on it.
			MTBConfigUtil.SetAttribute(configXmlNode, "MyChildId", childId.ToString(CultureInfo.InvariantCulture));

			// An empty position string leaves the element without a Position attribute.
			if (position.Length != 0)
			{
				MTBConfigUtil.SetAttribute(configXmlNode, "Position", position);
			}
			
			TreeNode configTreeNode;
			if (newNodeType == null)
			{
				configTreeNode = AddConfigTreeNode(configXmlNode, configParent, newNodePrefix);
			}
			else
			{
				configTreeNode = AddConfigTreeNode(configXmlNode, configParent, newNodePrefix, newNodeType);
			}

			// The page gets its child ID here; ReplaceNode and the list's slot lookup read it
			// back.
			IHierarchy nodeProp = (IHierarchy)configTreeNode.Tag;
			nodeProp.myChildId = childId;

			// The page's children list describes the slots the component offers, as defined by its
			// catalogue entry.
			foreach(Child child in nodeProp.children)
			{
				// The choice is reset for each insertion, so a value left from an earlier use of
				// the slot object is not reused.
				child.actualChild = "";
				XmlNode patternNode = null;

				if (pattern != null)
				{
					try
					{
						// First choice: a descendant of the pattern with this slot's MyChildId.
						patternNode = pattern.SelectSingleNode("descendant::*[@MyChildId='" + child.childId.ToString(CultureInfo.InvariantCulture) + "']");
						if (patternNode == null)
						{
							// Otherwise the pattern's Slave references are followed to a
							// Component, Device or Element of that name and slot anywhere in the
							// saved configuration.
							XmlNodeList slaves = pattern.SelectNodes("Slave");

							foreach (XmlNode slave in slaves)
							{
								patternNode = pattern.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='" + slave.InnerText + "' and @MyChildId='" + child.childId.ToString(CultureInfo.InvariantCulture) + "']");
								if (patternNode == null)
								{
									patternNode = pattern.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + slave.InnerText + "' and @MyChildId='" + child.childId.ToString(CultureInfo.InvariantCulture) + "']");
								}
								if (patternNode == null)
								{
									patternNode = pattern.SelectSingleNode("ancestor::MTBConfiguration//Element[@Name='" + slave.InnerText + "' and @MyChildId='" + child.childId.ToString(CultureInfo.InvariantCulture) + "']");
								}

								if (patternNode != null)
									break;
							}
						}

						// When no pattern element is found, this line throws into the empty catch,
						// leaving actualChild empty so the default choice below applies.
						child.actualChild = patternNode.Attributes["Name"].InnerText;
					}
					catch (Exception) {}
				}

				// Fallback order: the slot's declared default, then the first catalogue node of
				// its first allowed type; a slot left with no choice stays empty.
				if(child.actualChild.Length == 0)
				{
					if(child.defaultChild.Length != 0)
					{
						child.actualChild = child.defaultChild;
					}
					else
					{
						// Only the first allowed type is considered, and the first catalogue node
						// of that type in document order is taken.
						StringBuilder xpath = new StringBuilder("/MTBComponents/Nodes/Node[@Type='");
						xpath.Append(child.Types[0].Type);
						xpath.Append("']");
						XPathNavigator n = this.XMTBComponents.SelectSingleNode(xpath.ToString());
						if(n != null)
						{
							child.actualChild = n.GetAttribute("Name", "");
						}
					}
				}

				if(child.actualChild.Length != 0)
				{
					// Recursion passes the pattern element matched for this slot, so saved choices
					// are restored at every depth.
					InsertNode(configXmlNode, child.actualChild, child.prefix, configTreeNode.Nodes, child.position, child.childId, null, patternNode);
				}
			}

			((IPropertyPage)configTreeNode.Tag).init();

			// The returned node is the last one added to configParent; ReplaceNode moves it back
			// to the old index.
			return configTreeNode;
		}

		/// <summary>
		/// Uses the element's Name attribute as the catalogue key for the page.
		/// </summary>
		private TreeNode AddConfigTreeNode(XmlNode Node, TreeNodeCollection configParent, string newNodePrefix)
		{
			return AddConfigTreeNode(Node, configParent, newNodePrefix, Node.Attributes["Name"].InnerText);
		}

		/// <summary>
		/// Adds the tree node for an element, showing the localized name, prefixed as "Prefix:
		/// Name" when the slot has a prefix. The page is created from the catalogue node NodeName,
		/// and the node's image is taken from the page's IconID.
		/// </summary>
		private TreeNode AddConfigTreeNode(XmlNode Node, TreeNodeCollection configParent, string newNodePrefix, string NodeName)
		{
			string nodeName = MTBConfigResource.GetComponentName(Node, this.XMTBComponents);
			TreeNode newNode;

			// The prefix is localized as well; an empty prefix shows only the component name.
			if(newNodePrefix.Length > 0)
			{
				string prefix = MTBConfigResource.GetComponentName(newNodePrefix);
				newNode = configParent.Add(prefix + ": " + nodeName);
			}
			else
			{
				newNode = configParent.Add(nodeName);
			}

			// Only root nodes, which have no parent, get a page that receives this form.
			if (newNode.Parent == null)
			{
				newNode.Tag = GetPropertyPage(NodeName, newNode, Node, this);
			}
			else
			{
				newNode.Tag = GetPropertyPage(NodeName, newNode, Node);
			}
			if(newNode.Tag != null)
			{
				newNode.ImageIndex = ((IPropertyPage)newNode.Tag).IconID;
				newNode.SelectedImageIndex = newNode.ImageIndex;
			}

			return newNode;
		}

		/// <summary>
		/// Suspends painting of both controls and detaches AfterSelect, so building a subtree does
		/// not refresh the page for each new node. Every call must be paired with one EndUpdateUI,
		/// because each EndUpdateUI attaches the handler again.
		/// </summary>
		public void BeginUpdateUI()
		{
			Cursor.Current = Cursors.WaitCursor;
			this.configTree.BeginUpdate();
			this.compList.BeginUpdate();
			// The handler is removed by delegate equality, matching the one attached in
			// InitializeComponent or EndUpdateUI.
			this.configTree.AfterSelect -= new TreeViewEventHandler(this.configTree_AfterSelect);
		}
		/// <summary>
		/// Resumes painting and attaches AfterSelect again; it must follow exactly one
		/// BeginUpdateUI.
		/// </summary>
		public void EndUpdateUI()
		{
			this.configTree.EndUpdate();
			this.compList.EndUpdate();
			this.configTree.AfterSelect += new TreeViewEventHandler(this.configTree_AfterSelect);
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Used only inside a BeginUpdateUI and EndUpdateUI pair: it briefly ends the update so
		/// pending messages and painting are processed, then starts it again.
		/// </summary>
		public void RefreshUI()
		{
			EndUpdateUI();
			Application.DoEvents();
			Thread.Sleep(0);
			BeginUpdateUI();
		}

		public TreeNode ReplaceNode(TreeNode node, string newNodeName)
		{
			return ReplaceNode(node, newNodeName, true);
		}

		/// <summary>
		/// Replaces a tree node with a new catalogue component in the same slot. It keeps the
		/// slot's child ID, prefix, position and index, deletes the old XML and tree node, and
		/// inserts the new component under the parent's XML with default children. The node must
		/// have a parent, so roots cannot be replaced.
		/// </summary>
		public TreeNode ReplaceNode(TreeNode node, string newNodeName, bool UpdateUI)
		{
			if (UpdateUI)
			{
				Cursor.Current = Cursors.WaitCursor;
				this.configTree.AfterSelect -= new TreeViewEventHandler(this.configTree_AfterSelect);
			}

			// The parent is captured first, because DeleteTreeNode removes the node from it.
			TreeNode nodeParent = node.Parent;

			// The slot's child ID identifies the parent's Child entry, which supplies the display
			// prefix.
			int childId = ((IHierarchy)node.Tag).myChildId;
			string newPrefix = ((IHierarchy)nodeParent.Tag).getChild(childId).prefix;
			int newIndex = nodeParent.Nodes.IndexOf(node);
			string newPosition = MTBConfigUtil.GetInnerText(((IPropertyPage)node.Tag).configurationXmlNode.Attributes["Position"]);

			bool expanded = true;

			// Deleting also removes the Slave reference and any linked elements of the old
			// component, so the new one can create its own.
			DeleteTreeNode(node);

			// No pattern is passed, so the new component's slots get default components;
			// RestoreConfig then restores saved children when needed.
			TreeNode newNode = InsertNode(((IPropertyPage)nodeParent.Tag).configurationXmlNode, newNodeName, newPrefix, nodeParent.Nodes, newPosition, childId);

			// InsertNode appended the node at the end; moving it keeps the slot at its former
			// place among its siblings.
			nodeParent.Nodes.Remove(newNode);
			nodeParent.Nodes.Insert(newIndex, newNode);

			// With UpdateUI, AfterSelect is attached again before the selection changes, so
			// selecting the new node refreshes the page and the component list.
			if (UpdateUI)
			{
				this.configTree.AfterSelect += new TreeViewEventHandler(this.configTree_AfterSelect);
				// Also makes addComp_Click's next-node step start from the new node.
				this.configTree.SelectedNode = newNode;

				if (expanded)
				{
					newNode.Expand();
				}

				Cursor.Current = Cursors.Default;
			}

			return newNode;
		}

		/// <summary>
		/// Checks the catalogue's combination rules for putting NewNode in place of
		/// DestinationNode. Each NotTogetherWith CompPath XPath, evaluated from the destination's
		/// XML, blocks the change if it finds an element. For OnlyTogetherWith, at least one
		/// CompPath must find one. silent suppresses the explanatory message.
		/// </summary>
		public bool ReplaceIsAllowed(TreeNode DestinationNode, string NewNode, bool silent)
		{
			//The new component has to be checked against "NotTogetherWith" restriction:
			string xpath = "/MTBComponents/Nodes/Node[@Name='" + NewNode + "']/NotTogetherWith";
			// The rules sit in the new component's catalogue entry; a component without them is
			// always allowed.
			XPathNavigator nav = this.XMTBComponents.SelectSingleNode(xpath);
			if(nav != null)
			{
				XPathNodeIterator componentsToCheckAgainst = nav.Select("CompPath");
				while(componentsToCheckAgainst.MoveNext())
				{
					// Paths are evaluated from the element being replaced, which is still in the
					// document at this point.
					XmlNode n = ((IPropertyPage)DestinationNode.Tag).configurationXmlNode;
					string componentToCheckAgainst = componentsToCheckAgainst.Current.Value;
					// A match on the destination element itself is ignored, so a component does
					// not conflict with the one it replaces.
					XmlNode conflictingNode = n.SelectSingleNode(componentToCheckAgainst);
					if(conflictingNode != null && conflictingNode != n)
					{
						if(!silent)
						{
							string StringNewNode = MTBConfigResource.GetComponentName(NewNode);
							string ConflictingString = MTBConfigResource.GetComponentName(conflictingNode);
							ErrorMessageBox.Show(new Exception(string.Format(MTBConfigResource.GetResString("Exception.ConfigNotTogetherWith"), StringNewNode, ConflictingString)));
						}

						return false;
					}
				}
			}

			//The new component has to be checked against "OnlyTogetherWith" restriction:
			xpath = "/MTBComponents/Nodes/Node[@Name='" + NewNode + "']/OnlyTogetherWith";
			// One matching path is enough; the check stops at the first.
			nav = this.XMTBComponents.SelectSingleNode(xpath);
			if(nav != null)
			{
				XPathNodeIterator componentsToCheckAgainst = nav.Select("CompPath");
				// Stays false only when no path matched, and then the list built below names every
				// required component.
				bool allowed = false;
				StringBuilder formattedCompList = new StringBuilder();
				while(componentsToCheckAgainst.MoveNext())
				{
					XmlNode n = ((IPropertyPage)DestinationNode.Tag).configurationXmlNode;
					string componentToCheckAgainst = componentsToCheckAgainst.Current.Value;
					XmlNode togetherNode = n.SelectSingleNode(componentToCheckAgainst);
					if(togetherNode != null && togetherNode != n)
					{
						allowed = true;
						break;
					}
					else
					{
						// Names come from each CompPath's Name attribute and are joined with line
						// breaks for the message.
						formattedCompList.Append("\r\n");
						formattedCompList.Append(MTBConfigResource.GetComponentName(componentsToCheckAgainst.Current.GetAttribute("Name", "")));
					}
				}

				// A NotTogetherWith refusal above returns before this check is reached.
				if(!allowed)
				{
					if (!silent)
					{
						string StringNewNode = MTBConfigResource.GetComponentName(NewNode);
						ErrorMessageBox.Show(new Exception(string.Format(MTBConfigResource.GetResString("Exception.ConfigOnlyTogetherWith"), StringNewNode, formattedCompList.ToString())));
					}

					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Depth-first pre-order search below parentNode for the first node whose page has the
		/// given type; parentNode itself is not tested.
		/// </summary>
		public TreeNode GetConfigTreeNode(TreeNode parentNode, string nodeType)
		{
			foreach(TreeNode n in parentNode.Nodes)
			{
				if(((IHierarchy)n.Tag).myType == nodeType)
				{
					return n;
				}

				TreeNode m = GetConfigTreeNode(n, nodeType);
				if(m != null)
				{
					return m;
				}
			}
			
			return null;
		}

		/// <summary>
		/// The same search keyed on the child ID; the first match in pre-order wins when several
		/// slots share an ID.
		/// </summary>
		public TreeNode GetConfigTreeNode(TreeNode parentNode, int childID)
		{
			foreach(TreeNode n in parentNode.Nodes)
			{
				if(((IHierarchy)n.Tag).myChildId == childID)
				{
					return n;
				}

				TreeNode m = GetConfigTreeNode(n, childID);
				if(m != null)
				{
					return m;
				}
			}
			
			return null;
		}

		public string ClientID
		{
			get
			{
				return this.m_ClientID;
			}
		}
		/// <summary>
		/// The component's Icon element names an element under /MTBComponents/Icons whose value is
		/// the image index; any failure along the way yields index 0.
		/// </summary>
		public int GetIconID(System.Xml.XPath.XPathNavigator componentNode)
		{
			try
			{
				// A missing Icon element makes Value throw, which the catch turns into 0.
				return this.GetIconID(componentNode.SelectSingleNode("Icon").Value);
			}
			catch(Exception)
			{}

			return 0;
		}

		/// <summary>
		/// The name is used as an element name in the path, so it must be a valid XML name; a
		/// missing element or a non-numeric value yields 0.
		/// </summary>
		public int GetIconID(string iconName)
		{
			try
			{
				// ValueAsInt converts the element's text to the image list index.
				return this.XMTBComponents.SelectSingleNode("/MTBComponents/Icons/" + iconName).ValueAsInt;
			}
			catch(Exception)
			{}

			return 0;
		}

		/// <summary>
		/// Selecting or focusing the list re-evaluates whether the add button can be used.
		/// </summary>
		private void compList_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.enDisableCompButtons();
		}

		private void compList_Enter(object sender, EventArgs e)
		{
			this.enDisableCompButtons();
		}
	}
}
