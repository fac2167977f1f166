/*
 * Reports the device's convertible mode and learning-series platform status through a single
 * shared instance backed by a native support library. The constructor probes for dcscore.dll and
 * records the result, then loads and initializes cmpc_support.dll; the instance members return
 * NotAvailable or false whenever that flag is cleared.
 */
using System;
using System.Runtime.InteropServices;

namespace Client.Classmate
{
  public class ClassmateSupport
  {
    public enum Mode
    {
      /// <summary>
      /// Starting at 1000 makes Clamshell 1001 and Tablet 1002, the values the native mode query is
      /// read as.
      /// </summary>
      NotAvailable = 1000,
      Clamshell,
      Tablet
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string libname);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern bool FreeLibrary(IntPtr hModule);

    [DllImport("cmpc_support.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Initialize")]
    private static extern void Initialize_Dll();

    [DllImport("cmpc_support.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetConvertableSlateMode")]
    private static extern Mode GetConvertableSlateMode_Dll();

    [DllImport("cmpc_support.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsIntelLearningSeries")]
    public static extern Boolean IsIntelLearningSeriesPlatform();

    private static bool _isAvaiable = false;
    public static ClassmateSupport Instance = new ClassmateSupport();
    protected ClassmateSupport()
    {
      IntPtr handle = LoadLibrary("dcscore.dll");
      if (handle == IntPtr.Zero)
      {
        _isAvaiable = false;
        return;
      }

      _isAvaiable = true;
      // The probe handle is released immediately, since only whether loading succeeded matters.
      FreeLibrary(handle);

      LoadLibrary("cmpc_support.dll");
      Initialize_Dll();
    }

    public bool IsIntelLeargingSeriesPlatform
    {
      get
      {
        return _isAvaiable ? IsIntelLearningSeriesPlatform() : false;
      }
      
    }

    public Mode GetConvertableSlateMode()
    {
      try
      {
        if(_isAvaiable)
        {
          return GetConvertableSlateMode_Dll();
        }
      }
      catch(System.DllNotFoundException)
      {
        // Clearing the flag makes later calls skip the native entry and return NotAvailable
        // directly.
        _isAvaiable = false;
      }

      return Mode.NotAvailable;
    }
  }
}
