using UnityEngine;

/// <summary>
/// The venue screen's dropdown: a NewDropDown whose placeholder and error name the venue, and
/// which VenueManager asks whether a venue is chosen.
/// </summary>
public class DropdownManager : NewDropDown
{
    /// <summary>
    /// Must run before the venues are added, as NewDropDown's Initialize(string, string).
    /// </summary>
    public void Initialize(string selectText)
    {
        Initialize(selectText, "Venue");
    }

    /// <summary>
    /// Validates first, so an unchosen venue shows its error.
    /// </summary>
    public bool IsValueValid()
    {
        Validate();
        return IsValid;
    }
}
