namespace ToolboxCommon
{
    /// <summary>The busy animation of a running job (the animated image is drawn as the busy ring).</summary>
    public class GifImage : ProgressRing
    {
    }
}
