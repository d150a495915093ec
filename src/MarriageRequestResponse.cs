public enum MarriageRequestResponse
{
    /// <summary>
    /// The thresholds in these comments are rules for when each response is given.
    /// </summary>
    PoorFamily, //if both spouses have < 0, accept,
    BadFamilyRelationship, //for AgentFamilyRelationship > -50 accept
    BadPersonalRelationship, //if AgentFilter match 9174, < 0, -100
    Unattractive, //for Body type < 30, -50
    OfferRejected, //for Negotiation skill vs Sentimentality (if floor of required sacrifice), -50
    Accept, //for Generosity (Sacrifice < Agent Filter is 8483)
    /// <summary>
    /// A zero offer gives this response.
    /// </summary>
    NothingToOffer, //should be immediatelly sorted out, since the offer will be 0
}
