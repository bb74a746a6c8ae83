/*
 * Keeps one scene-wide instance that owns the static RioHandler and the selected RioConfig for
 * other scripts to use. Loading by index or by name exits any previous handler and creates a new
 * one on the config file in StreamingAssets. OnConfigLoaded fires once the new use case has
 * loaded. Disconnect fires OnConfigUnloaded and exits the handler.
 */
using UnityEngine;
using UnityEngine.Events;


public class RioManager : MonoBehaviour
{
    public static RioManager Instance;
    public static RioHandler Handler { get; private set; }
    public static RioConfig Config { get; private set; }
    public static bool IsLoaded { get => Handler != null; }

    [HeaderAttribute("Config")]
    public int indexToLoad = 0;
    public UnityEvent OnConfigLoaded;
    public UnityEvent OnConfigUnloaded;
    public string configFileName = "unified_config.properties";
    public RioConfig[] configs;

    private string completeConfigPath = null;
    private void OnValidate()
    {
        // Keeps the index in range in the editor: with 3 configs an index of 5 becomes 2, and with
        // none it becomes 0.
        if (configs != null && configs.Length > 0)
            indexToLoad = Mathf.Clamp(indexToLoad, 0, configs.Length - 1);
        else
            indexToLoad = 0;
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // A duplicate removes only this component, not its GameObject.
            Destroy(this);
            return;
        }
        
        Instance = this;
        completeConfigPath = System.IO.Path.Combine(Application.streamingAssetsPath, configFileName);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Disconnect();
            Instance = null;
        }
    }

    public void SetHostAdress(string newAdress)
    {
        // Only the first line starting with "host" is rewritten; if no line does, the file is
        // written back unchanged.
        string[] lines = System.IO.File.ReadAllLines(completeConfigPath);
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].StartsWith("host"))
            {
                lines[i] = "host = " + newAdress;
                break;
            }
        }
        System.IO.File.WriteAllLines(completeConfigPath, lines);
    }

    public void DefaultStart()
    {
        LoadByIndex(indexToLoad);
    }
    public void Disconnect()
    {
        OnConfigUnloaded?.Invoke();
        if (Handler != null)
        {
            Handler.Exit();
            Handler = null;
        }

        Config = default;
    }

    public void LoadByName(string configName)
    {
        // The handler is replaced even when no config name matches; the previous one is exited.
        Handler?.Exit();
        Handler = new RioHandler(completeConfigPath);

        // Matching ignores case and stops at the first config with that name.
        configName = configName.ToLower();
        foreach (var config in configs)
        {
            if (config.name.ToLower() == configName)
            {
                Config = config;
                Handler.LoadUseCase(Config.knowledgeSpaceName, Config.collaborationName, (usecase) =>
                {
                    OnConfigLoaded?.Invoke();
                });
                break;
            }
        }
    }
    public void LoadByIndex(int id)
    {
        Handler?.Exit();
        Handler = new RioHandler(completeConfigPath);

        // An out-of-range index leaves the new handler without a use case, keeps Config unchanged,
        // and does not fire OnConfigLoaded.
        if (id >= 0 && configs.Length > id)
        {
            Config = configs[id];
            Handler.LoadUseCase(Config.knowledgeSpaceName, Config.collaborationName, (usecase) =>
            {
                OnConfigLoaded?.Invoke();
            });
        }
    }
}
