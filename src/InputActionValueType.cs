/// <summary>
/// Value kind of an input action: vector, float or single action.
/// </summary>
public enum InputActionValueType
{    
    VectorAction,
    FloatAction,
    SingleAction,
}
