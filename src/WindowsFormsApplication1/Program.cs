using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoPlusInterface;
using System.Xml.Linq;
using System.Linq;
using log4net;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace WindowsFormsApplication1
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            log.Info("Application started.");

            // Both calls must come before any window is created, including the MessageBox below,
            // or SetCompatibleTextRenderingDefault throws.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            XDocument myLoadedConfig= null;
            try
            {
                // The path is relative, so it is resolved against the current working directory.
                myLoadedConfig = XDocument.Load("configV+.xml");
            }
            catch
            {
                MessageBox.Show("Failed to load configV+.xml ");
                return;
            }

            Dictionary<string, string> dMyParameters = new Dictionary<string, string>();
            Dictionary<string, string> dMyCamSettings = new Dictionary<string, string>();

            //Load config
            if (myLoadedConfig == null || !ParseConfig(myLoadedConfig, dMyParameters, dMyCamSettings))
            {
                MessageBox.Show("Application will now close");
                return;
            }

            INVRProvider myAssemblyProvider=null;
             // The key is always present because ParseConfig rejects configs without CompanyName,
             // and it is lower case because ParseConfig lowercases names. An empty value skips
             // everything, so the program ends without showing a window.
             if (dMyParameters["companyname"] != "")
                {
                    // Normalizes casing so only the first letter is upper case, e.g. "VENDOR"
                    // becomes "Vendor" and the file sought is "VPlusVendorImp.dll". A one-letter
                    // name works because Substring(1) then yields "".
                    String tempCompanyName=dMyParameters["companyname"].Substring(0, 1).ToUpper() + dMyParameters["companyname"].Substring(1).ToLower();
                    
                    myAssemblyProvider = CreateProviderInstance(tempCompanyName);
                    if (myAssemblyProvider == null)
                    {
                        MessageBox.Show("Cann't find implimentation:" + "VPlus"+ tempCompanyName +"Imp");
                        Application.Exit();
                       return;
                    }
                    myAssemblyProvider.Initialize();

                    CommandLineParser parser = new CommandLineParser(args);
                    
                        try
                        {
                            MainForm myMainForm = new MainForm(myAssemblyProvider,dMyParameters, dMyCamSettings,parser);
                            // MainForm reports construction failure through this flag instead of
                            // throwing, so the form is disposed without being shown.
                            if (!myMainForm.FailedConstructor){

                                Application.Run(myMainForm);
                            }
                            else
                            {
                                myMainForm.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    
                    // This is reached after the window closes, after a failed constructor, and
                    // after a caught exception from MainForm, so the recorder session is released
                    // in all of those cases.
                    myAssemblyProvider.Logout();
                }
        }

        /// <summary>
        /// Given the name part of a provider assembly (DLL) file, load it into the current
        /// Application Domain and then look for types that implement the INVRProvider
        /// interface, create one and return it
        /// </summary>
        /// <param name="assemblyInfo">Name part of the assembly file, placed between "VPlus" and "Imp.dll"</param>
        /// <returns>Instance of a class that implements the INVRProvider interface, or null</returns>
        public static INVRProvider CreateProviderInstance(string assemblyInfo)
        {
            try
            {
            // Load the dll into our application domain. Once we have done this we don't
            // know anything about it apart from the fact that it is somehow related to
            // this assembly.
            Assembly assembly = Assembly.LoadFrom("VPlus"+assemblyInfo+"Imp.dll");
            System.Type consumerType = null;

            if (assembly != null)
            {
                // Get a 'Type' object for the INVRProvider interface. This will let us determine if
                // any of the classes in the assembly implement the interface
                Type consumerInterfaceType = typeof (INVRProvider);

                // Enumerate all the types in the assembly
                Type[] types = assembly.GetTypes();

                // The first type in GetTypes order that implements INVRProvider is used, and any
                // others are ignored.
                foreach (Type type in types)
                {
                    // Get all the interfaces implemented by this type
                    Type[] interfaces = type.GetInterfaces();

                    // Enumerate all the interfaces the type we are currently investigating implements...
                    foreach (Type interfaceType in interfaces)
                    {
                        // And see if it is 'INVRProvider'
                        if (interfaceType == consumerInterfaceType)
                        {
                            // We've found a type that implements the interface, so break out of both loops
                            //  - at this point 'type' is the type that implements the interface
                            consumerType = type;
                            break;
                        }
                    }
                    if (consumerType != null)
                    {
                        break; //We already got the correct type
                    }
                }

                // Check that we have a type to use  
                if (consumerType != null)
                {
                    // The relative file name resolves against the working directory, the same base
                    // that LoadFrom used.
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo("VPlus"+ assemblyInfo + "Imp.dll");
                    log.Debug("Assembly found version: "+versionInfo.FileVersion);
                    // The type needs a public parameterless constructor; otherwise Activator
                    // throws and the general catch returns null.
                    return (INVRProvider)Activator.CreateInstance(consumerType);
                    
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            }
            catch (ReflectionTypeLoadException exc)
            {
                // this often means "file not found" - so let's try to get more info
                StringBuilder sb = new StringBuilder();
                // GetTypes throws this when dependent assemblies cannot be resolved, so each
                // loader message and any fusion log is collected.
                foreach (Exception load_exc in exc.LoaderExceptions)
                {
                    sb.AppendLine(load_exc.Message);
                    if (load_exc is FileNotFoundException)
                    {
                        var fileNotFoundException = load_exc as FileNotFoundException;
                        if (!string.IsNullOrEmpty(fileNotFoundException.FusionLog))
                        {
                            sb.AppendLine("Fusion Log:");
                            sb.AppendLine(fileNotFoundException.FusionLog);
                        }
                    }
                    sb.AppendLine();
                }
                // The executable's folder is appended because it can differ from the working
                // directory the DLL path was resolved against.
                sb.AppendLine(Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)));
                MessageBox.Show(sb.ToString());
                return null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Program::CreateProviderInstance:: "+ex.Message);
                return null;
            }
        }

        private static bool ParseConfig(XDocument config, Dictionary<string, string> myParams, Dictionary<string, string> cameraSettings)
        {
            // Put all params into dictionary
            IEnumerable<XElement> paramsList = from param in config.Descendants("Param")
                                               select param;
            foreach (XElement param in paramsList)
            {
                // Names are lowercased so lookups ignore the casing used in the XML.
                String paramName = ((string)param.Attribute("Name") ?? "").ToLower();
                String paramValue;

                // A missing Value becomes "", which for CompanyName means no provider is loaded.
                if (param.Attribute("Value") == null)
                {
                    MessageBox.Show("Value for param '" + paramName + "' was not defined , " + "defaulting to empty string");
                    paramValue = "";
                }
                else
                {
                    paramValue = param.Attribute("Value").Value;
                }


                // The first occurrence of a name wins, and later duplicates are only reported.
                if (myParams.ContainsKey(paramName))
                {
                    MessageBox.Show("Key " + paramName + " already has value: " + myParams[paramName]);
                }
                else
                {
                    myParams.Add(paramName, paramValue);
                }
            }

            // Check if mandatory params are present
            String[] mandatoryParams = { "AccessControlUsername", "AccessControlPassword", "TCPAddress" ,"CompanyName","Language"};
            {
                bool ok = true;
                // Every missing parameter is reported before returning, not just the first.
                foreach (String str in mandatoryParams)
                {
                    if (!myParams.ContainsKey(str.ToLower()))
                    {
                        MessageBox.Show("The mandatory paramater '" + str + "' in the XML file is mising. Please update the XML file and restart.");
                        ok = false;
                    }
                }
                return ok;
            }
        }
    }
}
