/*
 * Binds to exports of the host CAD executables and of the IxdeRoTELE helper modules, and wraps
 * each group in static methods that choose the right import at run time. The choice depends on
 * Environment.Is64BitProcess, on whether GblVal.acadexe equals "2012", or on the text returned by
 * GetACRegistryKey from IxdeRoTELE.in. A second group of methods goes through an ICADApplication
 * from GetCADApp, which also stores that object in GblVal.CADApp. Most of them make one call on it
 * and then call UnLoadIxdeRoTELE. WriteMessage and openDrawing use the stored GblVal.CADApp
 * instead, so GetCADApp must have run before them. A few standalone helpers check whether a DWG
 * file reads through Teigha and write a registry value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using iutility.CADBL;
using Teigha.DatabaseServices;
using System.Runtime.InteropServices;
using System.Security;
namespace iutility
{
    /// <summary>
    /// Every member is static and the class keeps no fields of its own. The host choice, the
    /// application object and the app path all come from GblVal.
    /// </summary>
    public class DLLWraper
    {
        /// <summary>
        /// These three status-bar imports are public and meant to be called directly. The private
        /// imports below are reached only through the Invoke* wrappers.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "?acedSetStatusBarProgressMeter@@YAHPB_WHH@Z", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 acedSetStatusBarProgressMeter(String label, Int32 minPos, Int32 maxPos);/// Set the range of values within which progress will be measured.
        [DllImport("acad.exe", EntryPoint = "?acedSetStatusBarProgressMeterPos@@YAHH@Z", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 acedSetStatusBarProgressMeterPos(Int32 pos); // Move the progress meter to a given position in the current range. 
        [DllImport("acad.exe", EntryPoint = "?acedRestoreStatusBar@@YAXXZ", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 acedRestoreStatusBar(); // Remove the progress meter from the status line and restore the normal status line.


        [DllImport("acad.exe", EntryPoint = "acedPutSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedPutSym(string args,IntPtr result);

        [DllImport("acad.exe", EntryPoint = "acedGetSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedGetSym2012(string args, out IntPtr result);
        [DllImport("accore.dll", EntryPoint = "acedGetSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedGetSym2013(string args, out IntPtr result);


        /// <summary>
        /// The entry point is a mangled C++ name, so it must match the exported symbol exactly.
        /// This PB_W form is the 32-bit signature, which InvokeacedPostCommand uses in a 32-bit
        /// process when GblVal.acadexe is "2012".
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "?acedPostCommand@@YAHPB_W@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedPostCommand2012(string strExpr);

        /// <summary>
        /// This is the same mangled export, taken from accore.dll. It is chosen whenever
        /// GblVal.acadexe is anything other than "2012".
        /// </summary>
        [DllImport("accore.dll", EntryPoint = "?acedPostCommand@@YAHPB_W@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedPostCommand2013(string strExpr);

        /// <summary>
        /// These use the 64-bit mangled names (PEB_W). They are picked when the process is
        /// 64-bit (Environment.Is64BitProcess), whatever the bitness of the operating system.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "?acedPostCommand@@YAHPEB_W@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedPostCommand2012x64(string strExpr);

        /// <summary>
        /// This is the 64-bit accore.dll counterpart. InvokeacedPostCommand picks it when the
        /// process is 64-bit and GblVal.acadexe is not "2012".
        /// </summary>
        [DllImport("accore.dll", EntryPoint = "?acedPostCommand@@YAHPEB_W@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedPostCommand2013x64(string strExpr);

        /// <summary>
        /// VVSSendCommand takes no argument, while VVSPostCommand takes a command string. With
        /// CharSet.Ansi the string is converted to the system ANSI code page, so characters that
        /// code page lacks do not reach the native side unchanged.
        /// </summary>
        [DllImport("IxdeRoTELE32.dll", EntryPoint = "VVSSendCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sdsPostCommand();

        [DllImport("IxdeRoTELE32.dll", EntryPoint = "VVSPostCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sdsPostCommand2(string cmd);

        /// <summary>
        /// The StringBuilder is marshalled as a writable buffer sized by its Capacity. Callers must
        /// create it with enough room for the value the native side writes.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acedGetEnv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedGetEnv2012(string sym, System.Text.StringBuilder var);

        [DllImport("accore.dll", EntryPoint = "acedGetEnv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedGetEnv2013(string sym, System.Text.StringBuilder var);

        /// <summary>
        /// The same sds_getenv export of icad.exe is declared twice, once with ANSI and once with
        /// Unicode marshalling. Invokesds_getenv picks between them by GblVal.acadexe.
        /// </summary>
        [DllImport("icad.exe", EntryPoint = "sds_getenv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_getenv2012(string sym, System.Text.StringBuilder var);

        [DllImport("icad.exe", EntryPoint = "sds_getenv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_getenv2013(string sym, System.Text.StringBuilder var);

        /// <summary>
        /// This sds_getenv is taken from pcad.exe instead of icad.exe. Invokesds_getenv uses it
        /// when the key text from IxdeRoTELE.in contains r17, r18, r19 or r20.
        /// </summary>
        [DllImport("pcad.exe", EntryPoint = "sds_getenv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_getenv2017(string sym, System.Text.StringBuilder var);
       

        /// <summary>
        /// This is the .arx build of GetVar. The IxdeRoTELE32.dll/64.dll imports further down
        /// export the same names for the sds path.
        /// </summary>
        [DllImport("IxdeRoTELE32.arx", EntryPoint = "GetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedGetVar(string sym, System.Text.StringBuilder var);

        /// <summary>
        /// This is the 64-bit .arx build of GetVar. InvokeacedGetVar selects it by process bitness
        /// alone.
        /// </summary>
        [DllImport("IxdeRoTELE64.arx", EntryPoint = "GetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedGetVarx64(string sym, System.Text.StringBuilder var);

        /// <summary>
        /// This is the 32-bit sds build of GetVar. Its 64-bit twin, sds_GetVarx64, is in the
        /// IxdeRo64 region.
        /// </summary>
        [DllImport("IxdeRoTELE32.dll", EntryPoint = "GetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_GetVar(string sym, System.Text.StringBuilder var);


        /// <summary>
        /// acedSetEnv has an unmangled export name, so one declaration per module serves either
        /// bitness. Only GblVal.acadexe decides between acad.exe and accore.dll.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acedSetEnv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedSetEnv2012(string var, string val);

        [DllImport("accore.dll", EntryPoint = "acedSetEnv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedSetEnv2013(string var, string val);

        /// <summary>
        /// This ANSI/Unicode pair follows the same pattern as sds_getenv above. The pcad.exe
        /// version below is picked by the r17 to r20 key test.
        /// </summary>
        [DllImport("icad.exe", EntryPoint = "sds_setenv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_setenv2012(string var, string val);

        [DllImport("icad.exe", EntryPoint = "sds_setenv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_setenv2013(string var, string val);

        [DllImport("pcad.exe", EntryPoint = "sds_setenv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_setenv2017(string var, string val);
 
        /// <summary>
        /// SetVar takes its value as a double, so these imports can only set numeric variables.
        /// InvokeacedSetVar and Invokesds_SetVar choose between the 32-bit and 64-bit builds.
        /// </summary>
        [DllImport("IxdeRoTELE32.arx", EntryPoint = "SetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedSetVar(string var, double val);

        [DllImport("IxdeRoTELE64.arx", EntryPoint = "SetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 acedSetVarx64(string var, double val);
        
        [DllImport("IxdeRoTELE32.dll", EntryPoint = "SetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_SetVar(string var, double val);
        
        /// <summary>
        /// Every SetTextStyle import returns void, so the wrappers cannot report whether the native
        /// call succeeded.
        /// </summary>
        [DllImport("IxdeRoTELE32.dll", EntryPoint = "SetTextStyle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern void sds_SetTextStyle(string sym, System.Text.StringBuilder var);

        [DllImport("IxdeRoTELE32.arx", EntryPoint = "SetTextStyle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern void ads_SetTextStyle(string sym, System.Text.StringBuilder var);

        [DllImport("IxdeRoTELE64.arx", EntryPoint = "SetTextStyle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern void ads_SetTextStylex64(string sym, System.Text.StringBuilder var);


        [DllImport("icad.exe", EntryPoint = "sds_invoke", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_invoke(string var, string val);

        #region IxdeRo64
        /// <summary>
        /// A process can only load modules of its own bitness. The wrappers therefore choose these
        /// 64-bit exports exactly when Environment.Is64BitProcess is true.
        /// </summary>
        [DllImport("IxdeRoTELE64.dll", EntryPoint = "VVSSendCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sdsPostCommandx64();

        [DllImport("IxdeRoTELE64.dll", EntryPoint = "VVSPostCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sdsPostCommand2x64(string cmd);

        [DllImport("IxdeRoTELE64.dll", EntryPoint = "GetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_GetVarx64(string sym, System.Text.StringBuilder var);
        [DllImport("IxdeRoTELE64.dll", EntryPoint = "SetVar", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern Int32 sds_SetVarx64(string var, double val);

        [DllImport("IxdeRoTELE64.dll", EntryPoint = "SetTextStyle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        private static extern void sds_SetTextStylex64(string sym, System.Text.StringBuilder var);
#endregion
        public static List<KeyValuePair<string,string>> GetTextStyleFontFileList()
        {
            return new List<KeyValuePair<string, string>>();
        }
        public static bool TextStyleFontFileExist(string stylename)
        {                
                 return true;
        }
        public static void SetTextStyleFontFile(string stylename, string fontfilename)
        {
            
        }
        /// <summary>
        /// Two tests select the import. Bitness picks the mangled signature and GblVal.acadexe
        /// picks the module. For example, a 64-bit process with acadexe "2013" calls the PEB_W
        /// export in accore.dll. The Int32 result is discarded.
        /// </summary>
        public static void InvokeacedPostCommand(string p)
        {
            
            if (Environment.Is64BitProcess)
            {
                if (GblVal.acadexe == "2012")
                    acedPostCommand2012x64(p);
                else
                    acedPostCommand2013x64(p);
            }
            else
            {
                if (GblVal.acadexe == "2012")
                    acedPostCommand2012(p);
                else
                    acedPostCommand2013(p);
            }
        }
        /// <summary>
        /// Only bitness matters here, because both modules export VVSSendCommand under the same
        /// plain name.
        /// </summary>
        public static void InvokesdsPostCommand()
        {
            if (Environment.Is64BitProcess)
            {
                sdsPostCommandx64();
            }
            else
            {
                sdsPostCommand();
            }
        }
        public static void InvokesdsPostCommand2(string cmd)
        {
            if (Environment.Is64BitProcess)
            {
                sdsPostCommand2x64(cmd);
            }
            else
            {
                sdsPostCommand2(cmd);
            }
        }
        /// <summary>
        /// Unlike the post-command wrapper, this one does not test bitness. Only GblVal.acadexe
        /// decides between acad.exe and accore.dll, and the value is written into sb.
        /// </summary>
        public static void InvokeacedGetEnv(string variable, StringBuilder sb)
        {
            if (GblVal.acadexe =="2012")
                acedGetEnv2012(variable, sb);
            else
                acedGetEnv2013(variable, sb);
        }
        /// <summary>
        /// This selects the .arx GetVar by bitness only and fills sb with the value.
        /// </summary>
        public static void InvokeacedGetVar(string variable, StringBuilder sb)
        {
            if (Environment.Is64BitProcess)
            {
                acedGetVarx64(variable, sb);
            }
            else
            {
                acedGetVar(variable, sb);
            }
        }

        /// <summary>
        /// This is the same bitness choice as InvokeacedGetVar, but it uses the IxdeRoTELE DLL
        /// builds.
        /// </summary>
        public static void Invokesds_GetVar(string variable, StringBuilder sb)
        {
            if (Environment.Is64BitProcess)
            {
                sds_GetVarx64(variable, sb);
            }
            else
            {
                sds_GetVar(variable, sb);
            }
        }
        /// <summary>
        /// There is a three-way choice of module and marshalling. "2012" goes to icad.exe with ANSI
        /// marshalling. Otherwise a key text containing r17 to r20 goes to pcad.exe, and anything
        /// else goes to icad.exe with Unicode marshalling.
        /// </summary>
        public static void Invokesds_getenv(string variable, StringBuilder sb)
        {
            // Each GetACRegistryKey call rereads IxdeRoTELE.in, so the test can open the file up
            // to four times. For example, key text "R18" lowercases to "r18" and fails the r17
            // test but matches r18, so pcad.exe is used. Key text "R16" matches none, so the
            // Unicode icad.exe import is used.
            if (GblVal.acadexe == "2012")
                sds_getenv2012(variable, sb);
            else if (GetACRegistryKey().ToLower().Contains("r17") || GetACRegistryKey().ToLower().Contains("r18")|| GetACRegistryKey().ToLower().Contains("r19") || GetACRegistryKey().ToLower().Contains("r20"))
                sds_getenv2017(variable, sb);
            else
                sds_getenv2013(variable, sb);
        }
        /// <summary>
        /// The module is chosen by GblVal.acadexe alone, in the same way as InvokeacedGetEnv.
        /// </summary>
        public static void InvokeacedSetEnv(string variable, string value)
        {
            if (GblVal.acadexe == "2012")
                acedSetEnv2012(variable, value);
            else
                acedSetEnv2013(variable, value);
        }
        /// <summary>
        /// This uses the same three-way rule as Invokesds_getenv, with the same repeated reads of
        /// IxdeRoTELE.in.
        /// </summary>
        public static void Invokesds_setenv(string variable, string value)
        {
            if (GblVal.acadexe == "2012")
                sds_setenv2012(variable, value);
            else if (GetACRegistryKey().ToLower().Contains("r17") || GetACRegistryKey().ToLower().Contains("r18") || GetACRegistryKey().ToLower().Contains("r19") || GetACRegistryKey().ToLower().Contains("r20"))
                sds_setenv2017(variable, value);
            else
                sds_setenv2013(variable, value);
        }
        /// <summary>
        /// The .arx SetVar build is picked by process bitness, and value goes across as a double.
        /// </summary>
        public static void InvokeacedSetVar(string variable, double value)
        {
            if (Environment.Is64BitProcess)
            {
                acedSetVarx64(variable, value);
            }
            else
            {
                acedSetVar(variable, value);
            }

        }
        /// <summary>
        /// This is the same bitness choice as InvokeacedSetVar, but it uses the IxdeRoTELE DLL
        /// builds.
        /// </summary>
        public static void Invokesds_SetVar(string variable, double value)
        {
            if (Environment.Is64BitProcess)
            {
                sds_SetVarx64(variable, value);
            }
            else
            {
                sds_SetVar(variable, value);
            }
        }

        /// <summary>
        /// The .arx SetTextStyle build is chosen by bitness, and sb is handed on as a writable
        /// buffer.
        /// </summary>
        public static void Invokeads_SetTextStyle(string sym, StringBuilder sb)
        {
            if (Environment.Is64BitProcess)
            {              
                ads_SetTextStylex64(sym, sb);
            }
            else
            {

                ads_SetTextStyle(sym, sb);
            }

        }
        /// <summary>
        /// This is the DLL counterpart of Invokeads_SetTextStyle, also chosen by process bitness.
        /// </summary>
        public static void Invokesds_SetTextStyle(string sym, StringBuilder sb)
        {
            if (Environment.Is64BitProcess)
            {
                sds_SetTextStylex64(sym, sb);
            }
            else
            {

                sds_SetTextStyle(sym, sb);
            }
        }
        /// <summary>
        /// A new CADApp is made on every call, and GblVal.CADApp is always overwritten with the
        /// result. A ParentModuleName other than "acad", "icad" or "bcad" sets it to null.
        /// </summary>
        public static ICADApplication GetCADApp()
        {
            // CADApp acts as the factory, and its Get maps each CADApplicationType to a
            // host-specific ICADApplication.
            CADApplication factory = new CADApp();
            ICADApplication capp=null;
            // ToLower makes the match case-insensitive, so "ACAD" and "acad" both select the acad
            // type. A null ParentModuleName throws here before any factory call.
            if (GblVal.ParentModuleName.ToLower() == "acad")
            {
                capp = factory.Get(CADApplicationType.acad);
            }
            else if (GblVal.ParentModuleName.ToLower() == "icad")
            {
                capp = factory.Get(CADApplicationType.icad);
            }
            else if (GblVal.ParentModuleName.ToLower() == "bcad")
            {
                capp = factory.Get(CADApplicationType.bcad);
            }
            // This assignment also runs when capp is null. An unknown module name therefore clears
            // any application stored by an earlier call.
            GblVal.CADApp = capp;
            return capp;
        }
        public static DataMap UpdateDrawing(String filename, DataMap dwgdata, OpenMode mode)
        {
            // Every wrapper below follows the same order: get the app, make one call, then
            // UnLoadIxdeRoTELE. If the call throws, the unload is skipped.
            ICADApplication icad = GetCADApp();
           // If GetCADApp returned null because the module name is unknown, this call throws
           // NullReferenceException and nothing is unloaded. The same holds for every wrapper
           // below that does not test for null.
           DataMap datamap= icad.UpdateAttributes(filename, dwgdata, mode);
            icad.UnLoadIxdeRoTELE();
           return datamap;
        }
         public static DataMap ImportDrawing(String filename, DataMap dwgdata, OpenMode mode)
        {
            ICADApplication icad = GetCADApp();
           // The DataMap returned by the host import is passed back to the caller unchanged.
           DataMap datamap= icad.ImportDrawing(filename, dwgdata, mode);
            icad.UnLoadIxdeRoTELE();
           return datamap;
        }
        public static void SetSystemVariable(string variable, object value)
        {
            ICADApplication  icad = GetCADApp();
            // value is typed as object, so converting it for the host is left to the
            // ICADApplication implementation.
            icad.SetSystemVariable(variable, value);
            icad.UnLoadIxdeRoTELE();
        }
        public static object GetSystemVariable(string variable)
        {
            ICADApplication icad = GetCADApp();
           object value= icad.GetSystemVariable(variable);
           icad.UnLoadIxdeRoTELE();
           return value;
        }
        public static void SetEnvironment(string variable, string value)
        {
            ICADApplication icad = GetCADApp();
            // This goes through the application object rather than the InvokeacedSetEnv or
            // Invokesds_setenv imports above.
            icad.SetEnvironment(variable, value);
            icad.UnLoadIxdeRoTELE();
        }
        public static string GetEnvironment(string variable)
        {
            ICADApplication icad = GetCADApp();
           string value= icad.GetEnvironment(variable);
           icad.UnLoadIxdeRoTELE();
           return value;
        }
        public static void SetLTCXData(DataMap data)
        {
            ICADApplication icad = GetCADApp();
            // Each wrapper makes a new application object through GetCADApp, so no state carries
            // over between calls except GblVal.CADApp.
            icad.SetLTCXData(data);
            icad.UnLoadIxdeRoTELE();
        }
        /// <summary>
        /// Show message in autocad/unocad editor
        /// </summary>
        /// <param name="message">String message</param>
        public static void WriteMessage(string message)
        {
            // This relies on GblVal.CADApp having been set by an earlier GetCADApp call, which the
            // host's start makes. It is null after a call with an unknown module name.
            GblVal.CADApp.WriteMessage(message);
        }
        public static void openDrawing(String fullfilename)
        {
           
            // This uses the stored GblVal.CADApp without making a new one and without unloading
            // afterwards. It throws if GetCADApp has not run or last returned null.
            GblVal.CADApp.OpenDrawing(fullfilename);
        }
      
        /// <summary>
        /// The file is read into a standalone Teigha Database without opening it in the host. Any
        /// exception counts as corruption, including a missing path or a file locked against
        /// reading.
        /// </summary>
        public static bool IsDwgCorrupted(string fullfilename)
        {
            bool iscorrupted = false;
            Database dwg = new Teigha.DatabaseServices.Database();
            try
            {
                // FileShare.Read lets other processes keep reading the file during the load. The
                // third argument turns off code-page conversion, and no password is given.
                dwg.ReadDwgFile(fullfilename, System.IO.FileShare.Read, false, String.Empty);
                dwg.Dispose();
            }
            catch (Exception ex)
            {
                // The database is disposed on both paths before the result is set, so a failed
                // read does not leave it undisposed.
                dwg.Dispose();
                iscorrupted = true;
            }

            return iscorrupted;
        }
        public static DrawingType GetDrawingType(string fullfilename,string[] blocknamelist)
        {
            try
            {
                ICADApplication icad = GetCADApp();
                DrawingType drawingtype= icad.GetDrawingType(fullfilename,blocknamelist);
                icad.UnLoadIxdeRoTELE();
                return drawingtype;
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack trace rather than shown. Callers cannot
                // tell a failure apart from a drawing whose type the host itself reports as
                // UnKnown.
                GblVal.AppendLog("Error: Ln 362 : "+ex.Message+ " "+ ex.StackTrace);
                
                return DrawingType.UnKnown;
            }
        }
        public static bool AddSupportPath()
        {
            ICADApplication icad = GetCADApp();
            // Only this wrapper tests for a null application. It shows a message box and returns
            // false without calling the host.
            if (icad == null)
            {
                MessageBox.Show("IxdeRo TELE stödjer inte arbete i flera progeCAD samtidigt. Välj den förs startade programmet. Stäng övriga progeCAD.");
                return false;
            }
            else
            {
                bool status = icad.AddSupportPath();
                icad.UnLoadIxdeRoTELE();
                return status;
            }

        }
        public static void teledshowicondialogicad()
        {
        }
        public static void RunCommand(string command)
        {
            ICADApplication icad = GetCADApp();
            // The command string is passed through unchanged to the host implementation.
            icad.RunCommand(command);
            icad.UnLoadIxdeRoTELE();
        }
        
        public static object GetPlotDeviceNames()
        {
            ICADApplication icad = GetCADApp();
            object plotdevices = icad.GetPlotDeviceNames();
            icad.UnLoadIxdeRoTELE();
            return plotdevices;
        }
        public static List<string> GetPlotConfigurationNameList()
        {
            ICADApplication icad = GetCADApp();
            List<string> plotconfigurations = icad.GetPlotConfigurationNameList();
            icad.UnLoadIxdeRoTELE();
            return plotconfigurations;
        }
        public static object GetPlotStyleTableNames()
        {
            ICADApplication icad = GetCADApp();
            object plotstyletables = icad.GetPlotStyleTableNames();
            icad.UnLoadIxdeRoTELE();
            return plotstyletables;
        }
        public static List<string> GetTextStyleList()
        {
            ICADApplication icad = GetCADApp();
            List<string> textstyles = icad.GetTextStyleList();
            icad.UnLoadIxdeRoTELE();
            return textstyles;
        }
        public static List<string> GetLineTypeListTest()
        {
            return null;
        }
        public static List<string> GetLineTypeList()
        {
            ICADApplication icad = GetCADApp();
            List<string> linetypes = icad.GetLineTypeList();
            icad.UnLoadIxdeRoTELE();
            return linetypes;
        }   
        /// <summary>
        /// One application object serves the whole list, and it is unloaded once after the loop.
        /// Each file's exception is caught and written into the result, so later files still plot.
        /// </summary>
        public static string InvokePlotDrawingList(List<String> filelist, IxdeRoLayout layoutconfig)
        {
            StringBuilder sbResult = new StringBuilder();
            ICADApplication icad = GetCADApp();
            int index = 0;
            while (index < filelist.Count)
            {
                try
                {
                    string status = icad.Plot(filelist[index], layoutconfig);
                    // Each file adds one line of the form "name : status". For example, two files
                    // give two lines, and an empty list gives an empty string after an unload.
                    sbResult.AppendLine(filelist[index] + " : " + status);
                }
                catch (Exception ex)
                {
                    sbResult.AppendLine(filelist[index] + " : " + ex.Message + " " + ex.StackTrace);
                }
                index++;
            }
            icad.UnLoadIxdeRoTELE();
            return sbResult.ToString();
        }

        public static object GetPaperList()
        {
            ICADApplication icad = GetCADApp();
            var papers = icad.GetPaperList();
            icad.UnLoadIxdeRoTELE();
            return papers;
        }
        public static object GetPaperListByPlotDevice(string plotdevicename)
        {
            ICADApplication icad = GetCADApp();
            // The paper list is requested for the named plot device only. The result is returned
            // as an untyped object.
            var papers =icad.GetPaperListByPlotDevice(plotdevicename);
            icad.UnLoadIxdeRoTELE();
            return papers;
        }

        public static string Plot( string filename, IxdeRoLayout layoutconfig)
        {
            ICADApplication icad = GetCADApp();

            // This is the same call that InvokePlotDrawingList makes per file, but here an
            // exception is not caught.
            string status = icad.Plot(filename, layoutconfig);
            icad.UnLoadIxdeRoTELE();
            return status;
        }
        public static string Plot1(string filename,string[] parameters)
        {
            return "true";
        }
        public static void CopyAttribute(string targetHandle, string targettag, string sourcevalue)
        {

            ICADApplication icad = GetCADApp();
            // targetHandle, targettag and sourcevalue are passed straight to the host, which does
            // the attribute lookup and write.
            icad.CopyAttribute(targetHandle,targettag, sourcevalue);
            icad.UnLoadIxdeRoTELE();
        }

        /// <summary>
        /// A fresh application object is made just to unload. Any failure, including a null
        /// application from an unknown module name, is shown in a message box and not rethrown.
        /// </summary>
        public static void UnLoadIxdeRoTELE()
        {
            try
            {
                ICADApplication icad = GetCADApp();
                icad.UnLoadIxdeRoTELE();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this one and the three after it never unload IxdeRoTELE.
        /// </summary>
        public static void SaveAsDrawing(string filename)
        {
            ICADApplication icad = GetCADApp();
            icad.SaveAsDrawing(filename);
        }
        public static bool IsPlotToFile(string plotdevicename)
        {
            ICADApplication icad = GetCADApp();
            // This returns the host's answer directly and does not unload afterwards.
            return icad.IsPlotToFile(plotdevicename);
        }
        public static void AddTextStyle(string drawingfilename)
        {
            ICADApplication icad = GetCADApp();
            icad.AddTextStyle(drawingfilename);
        }

        public static bool IsPlotFinished(string drawingfilename)
        {
            try
            {
                ICADApplication icad = GetCADApp();

               // On an exception, the method shows it and returns false. Callers then see false
               // both for a plot still running and for an error.
               return  icad.IsPlotFinished(drawingfilename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace + " Ln 616");

                return false;
            }
        }
        public static void SeticadApplication()
        {
        }
        /// <summary>
        /// CreateSubKey opens the key if it already exists. A failure to write the value is thrown
        /// on to the caller.
        /// </summary>
        public static void WriteValue(RegistryKey regGroup, string subKey, string KeyName, Object Value)
        {
            // CreateSubKey returns null when it fails. In that case the method returns silently
            // with nothing written.
            RegistryKey subKeys = regGroup.CreateSubKey(subKey);
            if (subKeys == null)
                return;
            try
            {
                // SetValue picks the registry value kind from the runtime type of Value, for
                // example a string or an int.
                subKeys.SetValue(KeyName, Value);
                subKeys.Close();
            }
            catch
            {
                throw;
            }
        }
        public static string GetACRegistryKey()
        {
            // Only the first line of IxdeRoTELE.in is read; its text after the last '$' is the
            // result. A line with no '$' comes back whole, and an empty file gives an empty
            // string. A missing file throws out of this method, not into the inner catch.
            using (StreamReader sr = new StreamReader(GblVal.AppPath + "\\IxdeRoTELE.in"))
            {
                String line;
                // The loop body returns on its first pass, so only the first line is ever used.
                // The final return is reached only for an empty file.
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        // For example, the line "  x$y$R19  " is trimmed and split into "x", "y"
                        // and "R19", so "R19" is returned. Invokesds_getenv then matches it as
                        // r19.
                        return line.Trim().Split('$').Last();
                        
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error : " + ex.Message, "IxdeRo VVS", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return String.Empty;
                    }
                }
            }
            return String.Empty;
        }
        public static void CloseLastDrawing()
        {
        }
    }
}
