/*
 * Names agent needs with power-of-two values and no [Flags] attribute; Undefined, zero, is the
 * default.
 */
namespace Needs
{
    public enum AgentNeedName
    {
        Undefined = 0,

        Eat = 1,
        Sleep = 2,
        Comfort = 4,
        Procreate = 8,
        Social = 16,
        StableTemperature = 32,
        Beauty = 64,
        SelfExpression = 128,
        Status = 256,
        PlayerReputation = 512,
        FairPayment = 1024
    }
}
