/*
 * Wraps one UI input row (the field, its placeholder, an error label, and check-mark and asterisk
 * icons found under This) and validates the text whenever it changes. Initialize must run first:
 * it looks up the child components, gathers bad-word source names from every BadWordProviderText
 * in the scene, and hooks OnFieldInput to the field's change event. Each edit then goes through
 * optional DD/MM auto-formatting, then trimming and optional uppercasing into Value, then
 * Validate. Validate sets IsValid, the error text and both icons. Customise, if used, must come
 * after Initialize, because Initialize resets the placeholder and result type.
 */
using Crosstales.BWF;
using Crosstales.BWF.Model;
using Crosstales.BWF.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class FieldScript : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Holds the trimmed, possibly uppercased field text, and is refreshed only by OnFieldInput.
    /// </summary>
    public string Value { get; private set; }

    public bool IsValid { get; private set; }

#endregion Properties

    #region Private Fields

    /// <summary>
    /// Recomputed from context on every read, so it follows whatever context Initialize stored; it
    /// feeds the placeholder and the error messages.
    /// </summary>
    private string humanisedContext
    {
        get
        {
            return Utility.GetHumanisedString(context);
        }
    }

    #endregion Private Fields

    #region Member Variables

    /// <summary>
    /// When true, Validate fails an empty Value with an "is required" message and keeps the
    /// asterisk showing until the value is valid.
    /// </summary>
    public bool IsRequired;

    public RectTransform This;

    private InputField field;

    private Text error;

    private Text placeHolder;

    private RectTransform verifiedSprite;

    private RectTransform requiredSprite;

    private string regex;

    private string context;

    /// <summary>
    /// Text length seen on the previous FormatDateToDDMM call, used to tell typing apart from
    /// deleting.
    /// </summary>
    private int stringLength;

    private List<BadWordProviderText> providers;

    /// <summary>
    /// Source names passed to Utility.IsProfane; it stays null when the scene has no
    /// BadWordProviderText.
    /// </summary>
    private List<string> sources;

    /// <summary>
    /// Gates both feedback icons: when false, the check mark and the asterisk stay hidden whatever
    /// the validation result.
    /// </summary>
    public bool ShowFeedbackIcons;

    private ResultType resultType;

    #endregion Member Variables

    #region Public Methods

    /// <summary>Initialize field.</summary>
    /// <param name="context">What kind of validation should be performed, eg. email, username</param>
    /// <param name="regex">Regular expression pattern</param>
    /// <param name="fieldType">Input field content type</param>
    public void Initialize(string context, string regex, InputField.ContentType fieldType = InputField.ContentType.Standard)
    {
        // The child paths are fixed, so a prefab without Field, Field/Placeholder, ErrorField,
        // Verified or Asterisk throws here.
        field = This.Find("Field").GetComponent<InputField>();
        placeHolder = This.Find("Field/Placeholder").GetComponent<Text>();
        error = This.Find("ErrorField").GetComponent<Text>();
        verifiedSprite = This.Find("Verified").GetComponent<RectTransform>();
        requiredSprite = This.Find("Asterisk").GetComponent<RectTransform>();

        providers = FindObjectsOfType<BadWordProviderText>().ToList();
        // The list is created lazily on the first provider and every provider's source names are
        // appended, with duplicates kept.
        providers.ForEach(x => { sources = sources ?? new List<string>(); sources.AddRange(x.Sources.Select(y => y.Name).ToList()); });

        ShowRequiredAsterisk(IsRequired);
        IsValid = false;
        SetError(string.Empty);

        // Each Initialize call registers one more listener; the new text argument is ignored
        // because OnFieldInput reads field.text itself.
        field.onValueChanged.AddListener((a) => OnFieldInput());

        this.context = context;
        this.regex = regex;

        // This runs after context is assigned because humanisedContext reads it.
        placeHolder.text = humanisedContext;
        field.contentType = fieldType;

        resultType = ResultType.NONE;
    }


    /// <summary>Customise field placeholder text and validation result.</summary>
    /// <param name="placeHolder">Field placeholder text. eg. 'Enter your email' - default is 'Context'</param>
    /// <param name="resultType">ResultType.NONE - nothing will be performed.
    /// ResultType.UPPERCASE - result value will be uppercase.
    /// <para>Default is ResultType.NONE</para></param>
    public void Customise(string placeHolder, ResultType resultType = ResultType.NONE)
    {
        if (!string.IsNullOrEmpty(placeHolder)) this.placeHolder.text = placeHolder;
        this.resultType = resultType;
    }


    /// <summary>
    /// Runs the required, pattern/date and profanity checks in order, and each failure overwrites
    /// the error text, so the last failing check's message is shown. For example, a value that
    /// misses the pattern and is also profane ends up showing "Keep it Clean Please".
    /// </summary>
    public void Validate()
    {
        IsValid = true;
        if (IsRequired && string.IsNullOrEmpty(Value))
        {
            SetError(string.Format("{0} is required", humanisedContext));
            IsValid = false;
        }

        if (!string.IsNullOrEmpty(Value))
        {
            // && binds tighter than ||, so this fails when a pattern is set and not matched, or
            // when IsValidDate rejects the value.
            if (!string.IsNullOrEmpty(regex) && !Regex.IsMatch(Value, regex) || !IsValidDate())
            {
                SetError(string.Format("Invalid {0}", humanisedContext));
                IsValid = false;
            }
        }

        // The profanity check is skipped for fields using exactly this email pattern (compared
        // case-insensitively) and for the Contest Code context.
        if(Utility.IsProfane(Value, sources) && string.Compare(regex, @"^[a-zA-Z][a-zA-Z0-9._-]*[@]{1}[a-zA-Z0-9-]+([.][a-zA-Z0-9-]+)*[.][a-zA-Z]{2,}$", true) != 0 && string.Compare(context, "Contest Code", true) != 0)
        {
            SetError("Keep it Clean Please");
            IsValid = false;
        }

        // Clears any message left over from an earlier, invalid edit.
        if(IsValid)
        {
            SetError(string.Empty);
            IsValid = true;
        }

        ShowCheckMark(IsValid && !string.IsNullOrEmpty(Value));
        ShowRequiredAsterisk(IsRequired && !IsValid);
    }

    public void OnFieldInput()
    {
        // Formatting runs only for the exact DD/MM pattern, and before Value is read so that Value
        // receives the formatted text.
        if (string.Compare(regex, @"^[0-9]{2}\/[0-9]{2}$") == 0)
            FormatDateToDDMM();

        Value = field.text.Trim();
        if (resultType == ResultType.UPPERCASE)
        {
            Value = Value.ToUpper();
            // Writing the text back keeps the visible field in step with the uppercased Value.
            field.text = Value;
        }

        Validate();
    }

    /// <summary>
    /// Contexts without DATE always pass. Otherwise the value must be in the two-digit DD/MM form,
    /// and it is rebuilt as year/month/day for DateTime.TryParse. So "31/04" fails, while "29/02"
    /// passes because 2016 is a leap year.
    /// </summary>
    public bool IsValidDate()
    {
        if (!context.ToUpper().Contains("DATE")) return true;
        if (string.IsNullOrEmpty(Value) || !Regex.IsMatch(Value, @"^[0-9]{2}\/[0-9]{2}$")) return false;

        char sep = '/';
        string[] parts = Value.Split(sep);

        int day = 1, month = 1;
        DateTime date = new DateTime(2016, 1, 1);

        if (parts.Length != 2 || !int.TryParse(parts[0], out day) || !int.TryParse(parts[1], out month))
        {
            return false;
        }

        return DateTime.TryParse($"{date.Year}/{month}/{day}", out date);
    }

    public void FormatDateToDDMM()
    {
        int length = field.text.Length;
        // When the text did not grow, as on a backspace over the slash, only the length is
        // recorded, so the deletion is not undone by reformatting.
        if (length <= stringLength)
        {
            stringLength = length;
            return;
        }
        else
        {
            stringLength = length;
        }

        string final = string.Empty;
        List<string> sArr = field.text.Trim().ToList().Select(x => x.ToString()).Where(x => x != "/").ToList();

        for (var sa = 0; sa < sArr.Count; sa++)
        {
            // Slashes go after the 2nd and 4th characters. For example, "12/345" strips to 12345,
            // builds "12/34/5", and the cut below trims it to "12/34".
            if (sa == 1 || sa == 3) sArr[sa] += @"/";
            final += sArr[sa];
        }

        if (final.Length > 5)
        {
            final = final.Substring(0, 5);
        }


        field.text = final;
        // Moves the caret to the end so typing continues after any inserted slash.
        field.caretPosition = field.text.Length;
    }

    /// <summary>
    /// Value and validity are updated by the change listener from Initialize, not here.
    /// </summary>
    public void SetValue(string val)
    {
        field.text = val;
    }

    public void SetValue(int val)
    {
        SetValue(val.ToString());
    }

    public void ClearValue()
    {
        SetValue(string.Empty);
        SetError(string.Empty);
    }

    public void SetError(string message = "")
    {
        error.text = message;
    }

    #endregion Public Methods

    #region Private Methods

    private void ShowRequiredAsterisk(bool show)
    {
        requiredSprite.gameObject.SetActive(ShowFeedbackIcons && show);
    }

    private void ShowCheckMark(bool show)
    {
        verifiedSprite.gameObject.SetActive(ShowFeedbackIcons && show);
    }

    #endregion Private Methods
}
