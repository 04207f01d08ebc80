/*
 * Imports an existing COM dispatch interface whose cache location property and numbered settings
 * reader exchange text as BSTR strings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
  [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("CB0A392D-F05E-48DA-BF33-1936D2CB77A5")]
  public interface ISettings
  {
    [DispId(1)]
    string CacheLocation { [return: MarshalAs(UnmanagedType.BStr)] get; set; }

    [DispId(2)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string ReadSettings(uint SettingId);
  }
}
