using FullInspector;

// Tell full inspector where our root directory is
public class UpdateFullInspectorRootDirectory : fiSettingsProcessor {
    public void Process() {
        // Must match the Full Inspector folder's location in the project, trailing slash included.
        fiSettings.RootDirectory = "Assets/3rd Party/FullInspector2/";
    }
}
