/*
 * Defines a string key shaped like a GUID for each named action or event, covering windows,
 * project items, updates, hidden elements, import, comparisons, 3D viewer titles, activation,
 * remarks and error reports. Each member is a const string, so its value is copied into the code
 * that uses it when that code is compiled. Every value in the list differs from every other, so a
 * key matched by its string stands for one name.
 */
namespace Evvavan.Model
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal, and its keys are visible only
    /// inside this assembly and any assembly granted access to its internals.
    /// </summary>
    class MessagingConstants
    {
        internal const string ExitInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e5f";
        internal const string OpenRecentFileInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e5a";
        internal const string OpenProjectItemInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e5b";
        internal const string WindowClosingInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e5c";
        internal const string OpenViewConfigurationInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e5e";
        
        internal const string ResetViewInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e1a";

        internal const string OpenAboutInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e1b";

        internal const string OpenSettingsInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e1d";

        internal const string ProjectItemAdded = "d5b627ba-49d6-48d4-a5e2-2733a72e1e1c";

        internal const string CloseSettingsInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e1e";

        internal const string DeleteProjectItemInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e1f";
        internal const string ProjectItemRemoved = "d5b627ba-49d6-48d4-a5e2-2733a72e1e2a";

        /// <summary>
        /// Update keys: one for an update being available, and one each for the two responses,
        /// downloading and updating or skipping.
        /// </summary>
        internal const string UpdateAvailable = "d5b627ba-49d6-48d4-a5e2-2733a72e1e2b";
        internal const string UpdateDownloadAndUpdateInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e2c";
        internal const string UpdateSkipInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e2e";

        internal const string CheckForUpdatesInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e1e2f";

        /// <summary>
        /// Paired keys for hiding and showing elements, followed by a key for clearing all hidden
        /// elements.
        /// </summary>
        internal const string HideElementsInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e2a";
        internal const string ShowElementsInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e2b";

    internal const string ClearHiddenElementsInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e2c";

        internal const string OpenImportInitiated= "d5b627ba-49d6-48d4-a5e2-2733a72e2e2d";

        internal const string CloseImportInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e2e";

        /// <summary>
        /// Code refers to these by the exact names ImportIfcInitated and DeleteBranchInitated, so
        /// renaming either means changing every use.
        /// </summary>
        internal const string ImportIfcInitated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e2f";

        internal const string DeleteBranchInitated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e3a";

        internal const string ComparisonCreated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e3b";

        internal const string OpenCompareWindowInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e3c";
internal const string NewElementDisplayed = "d5b627ba-49d6-48d4-a5e2-2733a72e2e3d";
        internal const string InitializeCompare3dViewModel = "d5b627ba-49d6-48d4-a5e2-2733a72e2e3e";
        internal const string ZoomAndClipSelectedInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e3f";
        /// <summary>
        /// Title change keys: one for the single 3D viewer, and one each for the original and
        /// destination 3D viewers.
        /// </summary>
        internal const string Title3dViewerChanged = "d5b627ba-49d6-48d4-a5e2-2733a72e2e1a";
        internal const string TitleOriginal3dViewerChanged = "d5b627ba-49d6-48d4-a5e2-2733a72e2e1b";
        internal const string TitleDestination3dViewerChanged = "d5b627ba-49d6-48d4-a5e2-2733a72e2e1c";

        internal const string ProjectViewerCompareInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e1d";
        internal const string ProjectViewerCompare3dInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e1e";


        /// <summary>
        /// Its last group begins 3733 rather than 2733, and that alone keeps it apart from
        /// ProjectViewerCompare3dInitiated, which ends the same way.
        /// </summary>
        internal const string ProjectViewerOpenSideBySideInitiated = "d5b627ba-49d6-48d4-a5e2-3733a72e2e1e";
        internal const string ProjectViewerOpenSavedCompareInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e2e1f";

        internal const string StructureGridFilteredLabelsCreated = "d5b627ba-49d6-48d4-a5e2-2733a72e3e1a";
        internal const string ComparisonGridFilteredLabelsCreated = "d5b627ba-49d6-48d4-a5e2-2733a72e3e1b";

        internal const string ActivationWindowCloseInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e3e1c";

        internal const string ActivationWindowOpenInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e3e1d";
        internal const string AddRemarkInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e3e1e";
        internal const string PrintRemarkInitiated = "d5b627ba-49d6-48d4-a5e2-2733a72e3e1f";

        internal const string SendErrorReportInitiated = "d5b627ba-49d6-48d4-a5e2-2733a71e3e2a";
    }
}
