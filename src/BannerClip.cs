/// <summary>
/// The banner clip an army's golems carry; NONE is no clip. Each clip owns a block of 25 banner
/// OID codes, so clip n's codes follow clip n-1's. The circle and square clips hold all 25
/// banner numbers, the others the first 10.
/// </summary>
public enum BannerClip
{
    NONE = 0,
    CIRCLE = 1,
    SQUARE = 2,
}
