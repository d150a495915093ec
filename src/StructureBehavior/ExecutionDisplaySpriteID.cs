namespace StructureBehavior
{
    /// <summary>
    /// Sprite sets of the execution display's chair and post animators ("R{rotation}S{id}"). Set 1 is
    /// the whole structure the display itself shows; the parts follow it.
    /// </summary>
    public enum ExecutionDisplaySpriteID
    {
        Idle = 2,
        PostFree = 3,
        PostScheduled = 4,
        PostReady = 5,
        CorpseHang = 6
    }
}
