namespace ValheimAnno
{
    /// <summary>When trees, rocks and grass are small (setting SmallNatureWhen).</summary>
    public enum NatureScale { CityViewOnly, Always, Off }

    /// <summary>Terrain of worlds created with the mod (setting NewWorldTerrainStyle).</summary>
    public enum TerrainStyle { Gentle, Valheim, Flat }
}
