namespace cymeNo.Helper
{
    /// <summary>
    /// Named by a using static in JPScoreViewModel; nothing of it is used there.
    /// </summary>
    public static class PublicFunc
    {
    }
}
