namespace LayerManagerUI.Views
{
    /// <summary>
    /// The DataContext that TableManager sets on itself; no binding reads from it, so it holds no
    /// members.
    /// </summary>
    internal class ViewModel
    {
    }
}
