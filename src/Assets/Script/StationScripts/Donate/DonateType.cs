/// <summary>
/// Three values telling which kind of donate item is meant.
/// </summary>
public enum DonateType
{
    blueprint,
    captain,
    engineer
}
