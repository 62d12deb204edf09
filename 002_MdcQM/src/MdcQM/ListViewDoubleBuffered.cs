/*
 * A ListView that paints into an off-screen buffer and skips the separate background erase; both
 * styles are set once in its constructor.
 */
using System.Windows.Forms;

namespace MdcQM
{
    /// <summary>
    /// 開啟雙緩衝繪製的 ListView, 頻繁更新時不閃爍
    /// </summary>
    public class ListViewDoubleBuffered : ListView
    {
        public ListViewDoubleBuffered()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
