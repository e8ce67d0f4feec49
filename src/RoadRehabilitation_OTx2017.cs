/*
 * Wraps a subassembly class that lives in a separately compiled proxy DLL. The static constructor
 * builds that DLL when it is missing or older than the template. It does this by filling
 * placeholders in the template source and compiling it with CodeDom. InitializeMethods then loads
 * the DLL, looks up four methods by name and creates one proxy instance, all kept in static
 * fields. Each public method forwards its call by reflection to that single shared instance.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
namespace Subassembly {
internal class RoadRehabilitation_OTx2017 {
    /// <summary>
    /// The one proxy object created in InitializeMethods; every wrapper instance invokes on it, so
    /// they all share its state.
    /// </summary>
    static object _subassemblyProxy = null;
    /// <summary>
    /// Resolved by name with GetMethod, which yields null when the proxy type has no public method
    /// of that name.
    /// </summary>
    static MethodInfo _DrawMethod = null;
    static MethodInfo _GetLogicalNamesMethod = null;
    static MethodInfo _GetInputParametersMethod = null;
    static MethodInfo _GetOutputParametersMethod = null;
    /// <summary>
    /// Runs once before first use of the type; an exception here surfaces as
    /// TypeInitializationException and leaves the type unusable.
    /// </summary>
    static RoadRehabilitation_OTx2017() {
        // Generate a proxy dll file for the subasembly. 
        string currentDirectoryPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        string proxyDllFilePath = Path.Combine(currentDirectoryPath, "70c7cce45454478f8654eefe70ee7ea6_Proxy.dll");  // Dll file name that will be generated. 
        // The template is looked for beside the host executable, not beside this assembly.
        string templatesDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        string templateProxyFilePath = Path.Combine(templatesDirectory, "ProxyDllTemplate.tpl");
        bool generateProxy = false;
        if (!File.Exists(proxyDllFilePath)) {
            generateProxy = true;
        } else if (File.Exists(templateProxyFilePath)) {  // Without a template, the present library is loaded as it is.
            DateTime proxyWriteTime = File.GetLastWriteTime(proxyDllFilePath);
            DateTime templateWriteTime = File.GetLastWriteTime(templateProxyFilePath);

            // A strict comparison, so equal timestamps keep the existing proxy.
            if((proxyWriteTime < templateWriteTime)) {
                generateProxy = true;
            }
        }
        if (generateProxy) {
            string templateProxyCode = File.ReadAllText(templateProxyFilePath);
            // Each Replace substitutes every occurrence of its placeholder in the template text.
            string sourceCodes = templateProxyCode.Replace("%SubassemblyClassName_Proxy%", "RoadRehabilitation_OTx2017");
            sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "70c7cce45454478f8654eefe70ee7ea6");
            sourceCodes = sourceCodes.Replace("%Version_Proxy%", "12.0.842.0");
            string assemblyReferencesWinForm = "System.Windows.Forms.dll";
            string assemblyReferencesCSharp = "Microsoft.CSharp.dll";
            string assemblyReferencesSystem = "System.dll";
            string[] assembliesReferenced = { assemblyReferencesWinForm, assemblyReferencesCSharp, assemblyReferencesSystem };

            // Deleting first means a failed compile leaves no proxy file, so the next load tries
            // to generate it again.
            if (File.Exists(proxyDllFilePath)) {
                File.Delete(proxyDllFilePath);
            }
            CompileCodes(sourceCodes, assembliesReferenced, proxyDllFilePath);
        }
        InitializeMethods(proxyDllFilePath);
    }

    static void InitializeMethods(string dllFile) {
                // A load or lookup failure is thrown on with its cause.
                try {
                        Assembly _proxy = Assembly.LoadFrom(dllFile);
                        // Passing true makes a missing type throw, which the catch below wraps.
                        Type _scriptClass = _proxy.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RoadRehabilitation_OTx2017", true);
                        _DrawMethod = _scriptClass.GetMethod("Draw");
                        _GetLogicalNamesMethod = _scriptClass.GetMethod("GetLogicalNames");
                        _GetInputParametersMethod = _scriptClass.GetMethod("GetInputParameters");
                        _GetOutputParametersMethod = _scriptClass.GetMethod("GetOutputParameters");
                        _subassemblyProxy = Activator.CreateInstance(_scriptClass);
                }
                catch (Exception e) {
                        throw new ApplicationException("Failed to load the proxy library " + dllFile, e);
                }
        }

    // Compile the subassembly codes.
    // sourceCodes - Codes to be compiled. 
    // assembliesReferenced - Array of dll files' path referenced
    // outputDLLPath - Path of dll file generated
    static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath){
        // The third argument asks for debug information; the assembly is written to outputDLLPath.
        CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
        cp.GenerateExecutable = false;

        using (CSharpCodeProvider csc = new Microsoft.CSharp.CSharpCodeProvider())
        {
            CompilerResults cr = csc.CompileAssemblyFromSource(cp, sourceCodes);
            if (cr.Errors.HasErrors)
            {
                // Every compiler error is converted to text and placed on its own line of the
                // message.
                throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<CompilerError>(cr.Errors)));
            }
        }
    }
        /// <summary>
        /// The proxy's return value, if any, is discarded; these wrappers only trigger the call.
        /// </summary>
        public void Draw(){
                _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames(){
                _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters(){
                _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters(){
                _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
}
}
