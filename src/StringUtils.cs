public static class StringUtils
{
    /// <summary>
    /// Seconds as minutes and seconds through a numeric format whose ':' is a literal, e.g. 83.5
    /// with "#0:00.000" gives "1:23.500".
    /// </summary>
    public static string FloatToTimeFormat(float time, string format)
    {
        var minutes = (int)(time / 60f);
        return (minutes * 100 + (time - minutes * 60f)).ToString(format);
    }
}
