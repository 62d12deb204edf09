using System;

namespace NDde.Foundation.Advanced.Monitor {
  /// <summary>
  /// A base class for DDEML activity events.
  /// </summary>
  internal abstract class DdemlActivityEventArgs : DdemlEventArgs {
      private IntPtr _TaskHandle = IntPtr.Zero;

      /// <summary>
      /// Only the task handle is kept here. Subclasses add the details of each event.
      /// </summary>
      public DdemlActivityEventArgs(
          IntPtr taskHandle)
      {
        _TaskHandle = taskHandle;
      }
          
      public IntPtr TaskHandle {
          get { return _TaskHandle; }
      }
  }

  /// <summary>
  /// Represents information about a call to a DDEML callback function.
  /// </summary>
  internal sealed class DdemlCallbackActivityEventArgs : DdemlActivityEventArgs {
  /// <summary>
  /// Initializes a new instance of the DdemlCallbackActivityEventArgs class.
  /// </summary>
  /// <param name="uType">Transaction type flags.</param>
  /// <param name="uFmt">Clipboard data format.</param>
  /// <param name="hConv">Handle to the conversation.</param>
  /// <param name="hsz1">Handle to a string.</param>
  /// <param name="hsz2">Handle to a string.</param>
  /// <param name="hData">Handle to a global memory object.</param>
  /// <param name="dwData1">Transaction-specific data.</param>
  /// <param name="dwData2">Transaction-specific data.</param>
  /// <param name="dwRet">Return value of the callback function.</param>
  /// <param name="taskHandle">The global identifier assigned by Windows.</param>
  public DdemlCallbackActivityEventArgs(
      int uType,
      int uFmt,
      IntPtr hConv,
      IntPtr hsz1,
      IntPtr hsz2,
      IntPtr hData,
      IntPtr dwData1,
      IntPtr dwData2,
      IntPtr dwRet,
      IntPtr taskHandle) 
          : base(taskHandle) {
      // Only the raw values are copied. This class never reads, locks or frees the memory or
      // strings that the handles refer to.
      _uType = uType;
      _uFmt = uFmt;
      _hConv = hConv;
      _hsz1 = hsz1;
      _hsz2 = hsz2;
      _hData = hData;
      _dwData1 = dwData1;
      _dwData2 = dwData2;
      _dwRet = dwRet;
  }

  /// <summary>
  /// Gets the callback transaction type.
  /// </summary>
  public int uType {
      get { return _uType; }
  }
  private int _uType;

  /// <summary>
  /// Gets the data format.
  /// </summary>
  public int uFmt {
      get { return _uFmt; }
  }
  private int _uFmt;

  /// <summary>
  /// Gets the handle to the conversation.
  /// </summary>
  public IntPtr hConv {
      get { return _hConv; }
  }
  /// <summary>
  /// These IntPtr.Zero initializers are always overwritten, because the constructor is the only one
  /// and it assigns every field.
  /// </summary>
  private IntPtr _hConv = IntPtr.Zero;

  /// <summary>
  /// Gets the handle to the item name string.
  /// </summary>
  public IntPtr hsz1 {
      // In DDEML, which string hsz1 and hsz2 name depends on the transaction type in uType.
      get { return _hsz1; }
  }
  private IntPtr _hsz1 = IntPtr.Zero;

  /// <summary>
  /// Gets the handle to the item name string.
  /// </summary>
  public IntPtr hsz2 {
      get { return _hsz2; }
  }
  private IntPtr _hsz2 = IntPtr.Zero;

  /// <summary>
  /// Gets the handle to the global memory object containing the data.
  /// </summary>
  public IntPtr hData {
      get { return _hData; }
  }
  private IntPtr _hData = IntPtr.Zero;

  /// <summary>
  /// Gets the callback transaction-specific data.
  /// </summary>
  public IntPtr dwData1 {
      get { return _dwData1; }
  }
  private IntPtr _dwData1 = IntPtr.Zero;

  /// <summary>
  /// Gets the callback transaction-specific data.
  /// </summary>
  public IntPtr dwData2 {
      get { return _dwData2; }
  }
  private IntPtr _dwData2 = IntPtr.Zero;

  /// <summary>
  /// The value returned to the DDEML library.
  /// </summary>
  /// <remarks>
  /// The return value is used only for XTYP_ADVREQ, XTYP_REQUEST, and XTYP_WILDCONNECT 
  /// transactions.
  /// </remarks>
  public IntPtr dwRet {
      // This is a recorded value. Nothing in this class passes it back to DDEML.
      get { return _dwRet; }
  }
  private IntPtr _dwRet = IntPtr.Zero;
  }
}
