using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using zalnetec.awm.Visuals;
using log4net;
using zalnetec.awm.Waste;
using Zalnetec.Library;
using zalnetec.awm.Waste.CollectionPoints;
using Ionic.Zip;
using System.Data.SqlClient;
using System.Windows.Media;
using System.Diagnostics;
using Esri.ArcGISRuntime.Geometry;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Visuals.AdaptiveWindow;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.Fractions;
using Microsoft.Office.Interop.Excel;
using Esri.ArcGISRuntime.UI.Controls;
using Button = System.Windows.Controls.Button;
using Ellipse = System.Windows.Shapes.Ellipse;
using Polygon = Esri.ArcGISRuntime.Geometry.Polygon;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.ComponentModel;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;
using System.Windows.Automation;
using System.Xml.XPath;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using DateTime = System.DateTime;
namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemMoveCluster_Click);
                    break;
                case 2:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteAvgSpeedsToAllClusters_Click);
                    break;
                case 3:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteAvgSpeedsFromOtherCluster_Click);
                    break;
                case 4:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteAvgSpeedsToGroupClusters_Click);
                    break;
                case 5:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemUseAvgSpeedsFromTour_Click);
                    break;
                case 6:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteVehicleToAllClusters_Click);
                    break;
                case 7:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteVehicleToGroupClusters_Click);
                    break;
                case 8:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteLocationsToAllClusters_Click);
                    break;
                case 9:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteLocationsToGroupClusters_Click);
                    break;
                case 10:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteMarkersToAllClusters_Click);
                    break;
                case 11:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteMarkersToGroupClusters_Click);
                    break;
                case 12:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteSimulationDataToAllClusters_Click);
                    break;
                case 13:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemPasteSimulationDataToGroupClusters_Click);
                    break;
                case 14:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemCopyCluster_Click);
                    break;
                case 15:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemClearCluster_Click);
                    break;
                case 16:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRenameTour_Click);
                    break;
                case 17:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSetTour_Click);
                    break;
                case 18:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemAddCollectionPointsToClusterByExternalId_click);
                    break;
                case 19:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRemoveFullyChippedCollectionPoints_Click);
                    break;
                case 20:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSetParentCluster_Click);
                    break;
                case 21:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemNewRoute_Click);
                    break;
                case 22:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRouteEdit_Click);
                    break;
                case 23:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRouteReconstruction_Click);
                    break;
                case 24:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemCreatePointRoute_Click);
                    break;
                case 25:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemArcRouteExportStreetList_Click);
                    break;
                case 26:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemArcRouteExportAddressList_Click);
                    break;
                case 27:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemArcRouteExportKml_Click);
                    break;
                case 28:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemArcRouteExportScreenshot_Click);
                    break;
                case 29:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemArcRoutePrintScreenshot_Click);
                    break;
                case 30:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemCompareRouteTourSequences_Click);
                    break;
                case 31:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRouteAssign_Click);
                    break;
                case 32:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRouteCopyTo_Click);
                    break;
                case 33:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemImportCollectionPointsFromFilter_Click);
                    break;
                case 34:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemImportClusters_Click);
                    break;
                case 35:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemClusterSetRouteSimulation_Click);
                    break;
                case 36:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemClusterSetDependentRouteSimulation_Click);
                    break;
                case 37:
                    this.buttonNew = ((System.Windows.Controls.Label)(target));

                    this.buttonNew.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.buttonNew_MouseDown);
                    break;
                case 38:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemNewProject_Click);
                    break;
                case 39:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemNewClusterSet_Click);
                    break;
                case 40:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemNewCluster_Click);
                    break;
                case 41:
                    this.buttonSave = ((System.Windows.Controls.Label)(target));

                    this.buttonSave.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.buttonSave_MouseDown);
                    break;
                case 42:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSaveModel_Click);
                    break;
                case 43:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSaveClusterSet_Click);
                    break;
                case 44:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSaveCurrentCluster_Click);
                    break;
                case 45:
                    this.buttonExport = ((System.Windows.Controls.Label)(target));

                    this.buttonExport.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.buttonExport_Click);
                    break;
                case 46:
                    this.menuItemExportRoutesForPrisatraTouch = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemExportRoutesForPrisatraTouch.Click += new System.Windows.RoutedEventHandler(this.menuItemExportRoutesForPrisatraTouch_Click);
                    break;
                case 47:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportClusters_Click);
                    break;
                case 48:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportClusterDetails_Click);
                    break;
                case 49:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportClusterOrRoute_Click);
                    break;
                case 50:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportCollectionPointList_Click);
                    break;
                case 51:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportStreetList_Click);
                    break;
                case 52:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportRouteAddressLists_Click);
                    break;
                case 53:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportStreetHousenumberList_Click);
                    break;
                case 54:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportClusterAssignment_Click);
                    break;
                case 55:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportAddressWithClusterMapping_Click);
                    break;
                case 56:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportClusterKmlFile_Click);
                    break;
                case 57:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportCityStreetWeekdayStartDateList_Click);
                    break;
                case 58:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportWasteCalenderListing_Click);
                    break;
                case 59:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportAthos_Click);
                    break;
                case 60:
                    ((System.Windows.Controls.Image)(target)).MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.helpContextMenu_MouseUp);
                    break;
                case 61:
                    ((System.Windows.Controls.Label)(target)).MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.menuItemExportAnalysis_MouseUp);
                    break;
                case 62:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportWeightModelValidation_Click);
                    break;
                case 63:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportDispositionPlan_Click);
                    break;
                case 64:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportClusterRouteCollectionPointVatList_Click);
                    break;
                case 65:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemExportTourFolder_Click);
                    break;
                case 66:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemClusterCityCountMatrix_Click);
                    break;
                case 67:
                    this.buttonRenderOptions = ((System.Windows.Controls.Label)(target));

                    this.buttonRenderOptions.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.buttonRenderOptions_MouseDown);
                    break;
                case 68:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 69:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 70:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 71:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 72:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 73:
                    this.cbRoadNetwork = ((System.Windows.Controls.CheckBox)(target));

                    this.cbRoadNetwork.Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 74:
                    this.cbStreetNames = ((System.Windows.Controls.CheckBox)(target));

                    this.cbStreetNames.Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 75:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 76:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 77:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 78:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 79:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 80:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.cbRenderingOption_Clicked);
                    break;
                case 81:
                    this.menuItemRenderCollectionPointTypes = ((System.Windows.Controls.MenuItem)(target));
                    break;
                case 82:
                    this.cmbRenderCollectionPointTypes = ((zalnetec.awm.Visuals.CheckedListBox)(target));
                    break;
                case 83:
                    this.buttonSyncWithCollectionPointManagement = ((System.Windows.Controls.Label)(target));

                    this.buttonSyncWithCollectionPointManagement.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonSyncWithCollectionPointManagement_MouseUp);
                    break;
                case 84:
                    this.buttonCoverage = ((System.Windows.Controls.Label)(target));

                    this.buttonCoverage.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonCoverage_MouseUp);
                    break;
                case 85:
                    this.buttonSpecialFunctions = ((System.Windows.Controls.Label)(target));

                    this.buttonSpecialFunctions.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonSpecialFunctions_MouseUp);
                    break;
                case 86:
                    this.menuItemGenerateClusters = ((System.Windows.Controls.MenuItem)(target));
                    break;
                case 87:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemGenerateClustersFromRegions_Click);
                    break;
                case 88:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemGenerateClusterProposal_Click);
                    break;
                case 89:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemGenerateClustersByCollectionPoints_Click);
                    break;
                case 90:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemGenerateClustersByCollectionPointTours_Click);
                    break;
                case 91:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemGenerateClusterForEachTour_Click);
                    break;
                case 92:
                    this.menuItemOptimizeClustersInBackground = ((System.Windows.Controls.CheckBox)(target));

                    this.menuItemOptimizeClustersInBackground.Checked += new System.Windows.RoutedEventHandler(this.menuItemOptimizeClustersInBackground_Checked);

                    this.menuItemOptimizeClustersInBackground.Unchecked += new System.Windows.RoutedEventHandler(this.menuItemOptimizeClustersInBackground_Unchecked);
                    break;
                case 93:
                    this.menuItemClassify = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemClassify.Click += new System.Windows.RoutedEventHandler(this.menuItemClassify_Click);
                    break;
                case 94:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSpecialExportPelbeniaCalendarDistribution_Click);
                    break;
                case 95:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemAnalyseZoneSynchronisation_Click);
                    break;
                case 96:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSetColorForClusters_Click);
                    break;
                case 97:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemHack_Click);
                    break;
                case 98:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemAddCpsByExternalIdsFromClipboard_Click);
                    break;
                case 99:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemSetDemandOnFirstUsage_Click);
                    break;
                case 100:
                    this.buttonRulesFunctions = ((System.Windows.Controls.Label)(target));

                    this.buttonRulesFunctions.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonRulesFunctions_MouseUp);
                    break;
                case 101:
                    this.effectiveDatePicker = ((Microsoft.Windows.Controls.DatePicker)(target));
                    break;
                case 102:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemResetEffectiveDate_Click);
                    break;
                case 103:
                    this.cmbScenario = ((System.Windows.Controls.ComboBox)(target));

                    this.cmbScenario.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbScenario_SelectionChanged);
                    break;
                case 104:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRenameScenario_Click);
                    break;
                case 105:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemDeletePlanProj_Click);
                    break;
                case 106:
                    this.buttonSetDefaultFraction = ((System.Windows.Controls.Label)(target));

                    this.buttonSetDefaultFraction.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonSetDefaultFraction_MouseUp);
                    break;
                case 107:
                    this.cmbClusterSet = ((System.Windows.Controls.ComboBox)(target));

                    this.cmbClusterSet.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbClusterSet_SelectionChanged);
                    break;
                case 108:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemRenameClustering_Click);
                    break;
                case 109:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemDeletePlanVar_Click);
                    break;
                case 110:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.menuItemMarkAsDefaultPlanVar_MouseUp);
                    break;
                case 111:
                    this.toolbarClusterList = ((System.Windows.Controls.StackPanel)(target));
                    break;
                case 112:
                    this.buttonSearchCluster = ((System.Windows.Controls.Label)(target));

                    this.buttonSearchCluster.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonSearchCluster_MouseUp);
                    break;
                case 113:
                    this.buttonSelectAll = ((System.Windows.Controls.Label)(target));

                    this.buttonSelectAll.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonSelectAll_MouseUp);
                    break;
                case 114:
                    this.buttonSelectNone = ((System.Windows.Controls.Label)(target));

                    this.buttonSelectNone.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonSelectNone_MouseUp);
                    break;
                case 115:
                    this.buttonEditCluster = ((System.Windows.Controls.Label)(target));

                    this.buttonEditCluster.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonEditCluster_MouseUp);
                    break;
                case 116:
                    this.buttonRegionTool = ((System.Windows.Controls.Label)(target));

                    this.buttonRegionTool.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonRegionTool_MouseUp);
                    break;
                case 117:
                    this.buttonCollectionPointActions = ((System.Windows.Controls.Label)(target));

                    this.buttonCollectionPointActions.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonCollectionPointActions_MouseUp);
                    break;
                case 118:
                    this.menuItemSearchCollectionPoint = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemSearchCollectionPoint.Click += new System.Windows.RoutedEventHandler(this.menuItemSearchCollectionPoint_Click);
                    break;
                case 119:
                    this.menuItemIntelligentCollectionPointTool = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemIntelligentCollectionPointTool.Click += new System.Windows.RoutedEventHandler(this.menuItemIntelligentCollectionPointTool_Click);
                    break;
                case 120:
                    this.menuItemSelectAndEditCollectionPoints = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemSelectAndEditCollectionPoints.Click += new System.Windows.RoutedEventHandler(this.menuItemSelectAndEditCollectionPoints_Click);
                    break;
                case 121:
                    this.menuItemMoveCollectionPoints = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemMoveCollectionPoints.Click += new System.Windows.RoutedEventHandler(this.menuItemMoveCollectionPoints_Click);
                    break;
                case 122:
                    this.menuItemChangePickupPoints = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemChangePickupPoints.Click += new System.Windows.RoutedEventHandler(this.menuItemChangePickupPoints_Click);
                    break;
                case 123:
                    this.buttonImport = ((System.Windows.Controls.Label)(target));

                    this.buttonImport.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonImport_MouseUp);
                    break;
                case 124:
                    this.buttonMergeClusters = ((System.Windows.Controls.Label)(target));

                    this.buttonMergeClusters.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonMergeClusters_MouseUp);
                    break;
                case 125:
                    this.menuItemDuplicateCluster = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemDuplicateCluster.Click += new System.Windows.RoutedEventHandler(this.menuItemDuplicateCluster_Click);
                    break;
                case 126:
                    this.menuItemMergeCluster = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemMergeCluster.Click += new System.Windows.RoutedEventHandler(this.menuItemMergeCluster_Click);
                    break;
                case 127:
                    this.menuItemIntegrateCluster = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemIntegrateCluster.Click += new System.Windows.RoutedEventHandler(this.menuItemIntegrateCluster_Click);
                    break;
                case 128:
                    this.menuItemExtractFromCluster = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemExtractFromCluster.Click += new System.Windows.RoutedEventHandler(this.menuItemExtractCluster_Click);
                    break;
                case 129:
                    this.menuItemRemoveFullyChippedCollectionPoints = ((System.Windows.Controls.MenuItem)(target));

                    this.menuItemRemoveFullyChippedCollectionPoints.Click += new System.Windows.RoutedEventHandler(this.menuItemRemoveFullyChippedCollectionPoints_Click);
                    break;
                case 130:
                    this.buttonDeleteClusters = ((System.Windows.Controls.Label)(target));

                    this.buttonDeleteClusters.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonDeleteClusters_MouseUp);
                    break;
                case 131:
                    this.buttonCalculateRoutes = ((System.Windows.Controls.Label)(target));

                    this.buttonCalculateRoutes.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonCalculateRoutes_MouseUp);
                    break;
                case 132:
                    this.buttonAnalyse = ((System.Windows.Controls.Label)(target));

                    this.buttonAnalyse.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.buttonAnalyse_MouseUp);
                    break;
                case 133:
                    this.listClusters = ((Zalnetec.Library.Visuals.WPFDataGrid)(target));

                    ((System.Windows.Controls.Primitives.Selector)(this.listClusters)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.listClusters_SelectionChanged);
                    break;
                case 134:
                    this.columnSequence = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 136:
                    this.cmbTour = ((Microsoft.Windows.Controls.DataGridComboBoxColumn)(target));
                    break;
                case 137:
                    this.columnFraction = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 138:
                    this.cmbVehicle = ((Microsoft.Windows.Controls.DataGridComboBoxColumn)(target));
                    break;
                case 139:
                    this.cbRouteColumn = ((System.Windows.Controls.CheckBox)(target));

                    this.cbRouteColumn.Unchecked += new System.Windows.RoutedEventHandler(this.cbRouteColumn_Unchecked);
                    break;
                case 140:
                    this.columnParentCluster = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 141:
                    this.columnGroup = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 142:
                    this.columnBins = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 143:
                    this.columnTwoWheelBins = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 144:
                    this.columnFourWheelBins = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 145:
                    this.columnNrOfDumps = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 146:
                    this.columnNrOfTrips = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 147:
                    this.columnWeight = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 148:
                    this.columnPlannedWeight = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 149:
                    this.columnDuration = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 150:
                    this.columnIsVehicleDrivingTimeExceeded = ((Microsoft.Windows.Controls.DataGridTemplateColumn)(target));
                    break;
                case 151:
                    this.columnTotalWorkload = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 152:
                    this.columnNormalizedWorkload = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 153:
                    this.columnComment = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
                    break;
                case 154:
                    this.clusterUI = ((ClusterXUI)(target));
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            if ((connectionId == 135))
            {
                ((System.Windows.Shapes.Rectangle)(target)).MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.Rectangle_MouseUp);
            }
        }
    }
}
