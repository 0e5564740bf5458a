using System.Collections.Generic;

namespace ValheimAnno
{
    public static class Economy
    {
        /// <summary>The town's warehouse stock, item name to count; AnnoWorld loads and saves it.</summary>
        public static readonly Dictionary<string, int> Stock = new Dictionary<string, int>();

        /// <summary>How many of the item the warehouse holds, 0 for none.</summary>
        public static int Count(string item) => Stock.TryGetValue(item, out int n) ? n : 0;
    }
}
