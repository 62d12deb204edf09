namespace MdcQM.Plugin.DDE {
  /// <summary>
  /// DDE 工具組
  /// </summary>
  public class DDEToolkit {
  }
}
