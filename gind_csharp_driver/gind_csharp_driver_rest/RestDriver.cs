/*
 * Builds the family of REST driver clients from five server addresses and a websocket command
 * port. These come from a key=value configuration file, from explicit arguments, or from the
 * current static values. The addresses are static fields, so each constructor that sets them
 * changes them for all code in the process, and InitializeDriver reads them only after they are
 * set. The version getters read application settings and fall back to NOT DEFINED.
 */
using obtaza;
using fenrato;
using gind_csharp_utils;
using System;
using System.Configuration;
using System.IO;

namespace gind_csharp_driver_rest
{
    public class RestDriver
    {
        /// <summary>
        /// Defaults, used when a driver is built from the user alone and no earlier instance has
        /// overwritten them.
        /// </summary>
        public static string RIODA_SERVER_ADDRESS = "http://localhost:9102/r-ioda";
        public static string RIOSE_SERVER_ADDRESS = "http://localhost:9110/r-iose";
        public static string RIOXO_SERVER_ADDRESS = "http://localhost:9126/r-ioxo";
        public static string RIOTA_SERVER_ADDRESS = "http://localhost:9108/r-iota";
        public static string GOVERNANCE_ADDRESS = "http://localhost:10101/gov";

        public static string RIODA_WEBSOCKET_COMMAND_SERVICE_PORT = "12000";

        private UsersDriverClient usersDriver;
        private TasksDriverClient tasksDriver;

        public EventsDriverClient eventDriver { get; set; }
        public MetaModelsDriverClient metaModelDriver { get; set; }
        public ModelsDriverClient modelDriver { get; set; }
        public ProcessDriverClient processDriver { get; set; }
        public AppUserTaskDriverClient appUserTaskDriver { get; set; }
        public DetectDriverClient detectionDriver { get; set; }

        public RestDriver(string path, SystemUser user)
        {
            Console.WriteLine("read configuration file from: " + path);
            String[] lines = File.ReadAllLines(path);
            foreach (String line in lines)
            {
                Console.WriteLine(line);
            }
            String host = getConfigValue("host", lines);
            RIODA_SERVER_ADDRESS = "http://" + host + ":" + getConfigValue("r-ioda...port", lines) + "/r-ioda";
            RIOSE_SERVER_ADDRESS = "http://" + host + ":" + getConfigValue("r-iose...port", lines) + "/r-iose";
            RIOXO_SERVER_ADDRESS = "http://" + host + ":" + getConfigValue("r-ioxo...port", lines) + "/r-ioxo";
            RIOTA_SERVER_ADDRESS = "http://" + host + ":" + getConfigValue("r-iota...port", lines) + "/r-iota";
            GOVERNANCE_ADDRESS = "http://" + host + ":" + getConfigValue("governance-web-service...port", lines) + "/gov";
            RIODA_WEBSOCKET_COMMAND_SERVICE_PORT = getConfigValue("websocket-command-service-port", lines);

            InitializeDriver(user);
        }
        public RestDriver(string rioda_addr, string riose_addr, string rioxo_addr, string riota_addr, string governance_address, string websocket_command_service_port, SystemUser user)
        {
            RIODA_SERVER_ADDRESS = rioda_addr;
            RIOSE_SERVER_ADDRESS = riose_addr;
            RIOXO_SERVER_ADDRESS = rioxo_addr;
            RIOTA_SERVER_ADDRESS = riota_addr;
            GOVERNANCE_ADDRESS = governance_address;
            RIODA_WEBSOCKET_COMMAND_SERVICE_PORT = websocket_command_service_port;

            InitializeDriver(user);
        }

        /// <summary>
        /// Uses whatever the static addresses hold now: the defaults, or values set by an earlier
        /// RestDriver.
        /// </summary>
        public RestDriver(SystemUser user)
        {
            InitializeDriver(user);
        }

        private void InitializeDriver(SystemUser user)
        {
            // modelDriver is created before eventDriver, which receives it, and the users and
            // tasks clients are created before the app user task client that combines them.
            metaModelDriver = new MetaModelsDriverClient(RIODA_SERVER_ADDRESS, user);
            modelDriver = new ModelsDriverClient(RIODA_SERVER_ADDRESS, GOVERNANCE_ADDRESS, user);
            eventDriver = new EventsDriverClient(RIOSE_SERVER_ADDRESS, user, modelDriver);
            processDriver = new ProcessDriverClient(RIODA_SERVER_ADDRESS, RIODA_WEBSOCKET_COMMAND_SERVICE_PORT, user);
            usersDriver = new UsersDriverClient(RIOXO_SERVER_ADDRESS, user);
            tasksDriver = new TasksDriverClient(RIOXO_SERVER_ADDRESS, user);
            appUserTaskDriver = new AppUserTaskDriverClient(usersDriver, tasksDriver);
            detectionDriver = new DetectDriverClient(RIOTA_SERVER_ADDRESS, user);
        }

        private String getConfigValue(String propertyName, String[] lines)
        {
            foreach (String line in lines)
            {
                // Lines without '=' are skipped, and the first line whose trimmed key equals
                // propertyName wins. The value is the trimmed text between the first '=' and any
                // second '=', so the line host = h gives h.
                if (line.Contains("="))
                {
                    String key = line.Split('=')[0].Trim();
                    String value = line.Split('=')[1].Trim();
                    if (key.Equals(propertyName))
                    {
                        return value;
                    }

                }
            }
            // A missing key aborts construction of the driver.
            throw new Exception("Impossible to find this property in config file: " + propertyName);
        }

        public string getVersion()
        {
            string version = "NOT DEFINED";
            if (ConfigurationManager.AppSettings.Get("gind-version") != null)
            {
                version = ConfigurationManager.AppSettings.Get("gind-version");
            }
            return version;
        }

        public string getCreationDate()
        {
            string versionDate = "NOT DEFINED";
            if (ConfigurationManager.AppSettings.Get("gind-date") != null)
            {
                versionDate = ConfigurationManager.AppSettings.Get("gind-date");
            }
            return versionDate;
        }
        public string getUnityVersion()
        {
            string versionDate = "NOT DEFINED";
            if (ConfigurationManager.AppSettings.Get("gind-unity-version") != null)
            {
                versionDate = ConfigurationManager.AppSettings.Get("gind-unity-version");
            }
            return versionDate;
        }
    }
}
