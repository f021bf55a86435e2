namespace BrutalREPO.Core
{
    // Тиры событий, от лучших к худшим. ShopOnly роллится только в магазине.
    public enum EventTier
    {
        ShopOnly,
        VeryGood,
        Good,
        Pleasant,
        Neutral,
        Unfortunate,
        Bad,
        ReallyBad,
        TooMuchBad
    }
}
