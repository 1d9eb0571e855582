namespace MapGenerator
{
    /// <summary>
    /// The kinds of marker lists a structure offers to game modes.
    /// </summary>
    public enum StructureMarkerEnum
    {
        SosigSpawn,
        GuardPoint,
        SniperPoint,
        PatrolPath,
        Encryptions,
    }
}
