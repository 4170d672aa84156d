/*
 * Turns a status effect, a prefix/suffix action or a region feature into tooltip or ticker text,
 * optionally with a RegionStatusWidgetV7 row that shows the source. Each SetData overload stores
 * one source, clears the others, sets statusType and builds the text with HandleDescription. It
 * then sizes the root widget to the label width and a height of 150, sets the buff or debuff tint
 * and toggles drag-scrolling. Only region-backed text is rebuilt in LateUpdate, so mana and relic
 * counts stay current; effect and action text is built once. Effect text can contain (%c) and
 * (%f{...}) placeholders, which are filled from the modification's value or from an NCalc
 * expression whose bracketed parameters are resolved by reflection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using NCalc;
using ZENVORIA.Logging;
using GolemArcana;

using Localize;

using ActionEngine;
/// <summary>
/// Usually used in tickers, but can be used as a general tooltip
/// </summary>
public class StatusEffectDescriptionWidgetV7 : UIModuleWidget 
{
    [SerializeField]
    private UIWidget rootWidget = null;

    [SerializeField]
    private UISprite buffSprite;

    [SerializeField]
    private UISprite debuffSprite;

    [SerializeField]
    private UILabel description;

    [SerializeField]
    private UIDragScrollView scrollDrag;

    [SerializeField]
    private BoxCollider scrollCollider;

    [SerializeField]
    private RegionStatusWidgetAnchorV7 statusAnchor;

    /// <summary>
    /// Shared by every instance. When true, effects and actions without a short description still
    /// count as supported and show their fallback description instead.
    /// </summary>
    public static bool UseFallbackDescriptions = false;

    private StatusEffect effect;
    private Region region;
    private AbstractActor.PrefixSuffixAction prefSuf;

    // overriden dimension variables.
    private RegionStatusWidgetV7.RegionStatusType statusType;
    /// <summary>
    /// Applied to rootWidget by UpdateDimensions and exposed through Width and Height. They come
    /// from the label width and a height of 150, or from the caller in the size-only overload.
    /// </summary>
    private int mWidth;
    private int mHeight;

    public static bool SupportsTickerDescription(StatusEffect e)
    {
        // An effect is supported if it has a short description, or if fallback descriptions are
        // enabled.
        return !string.IsNullOrEmpty(e.ShortDescription) || UseFallbackDescriptions;
    }

    public static bool SupportsTickerDescription(ActionEngine.Action a)
    {
        if (UseFallbackDescriptions) return true;
        // An action is supported if any of its short descriptions is non-empty.
        string[] descriptions = a.AllShortDescriptions(false);

        for (int i = 0; i < descriptions.Length; ++i)
        {
            if (!string.IsNullOrEmpty(descriptions[i])) return true;
        }

        return false;
    }

    public int Width
    {
        get { return mWidth; }
    }

    public int Height
    {
        get { return mHeight; }
    }

    protected override void Awake()
    {
        // Drag-scrolling stays off until a SetData call asks for it.
        this.SetScroll(false);
    }

    public void SetData(StatusEffect effect, bool showOriginInfo, bool needsScroll = false)
    {
        this.effect = effect;
        this.region = null;
        this.prefSuf = null;
        this.statusType = RegionStatusWidgetV7.RegionStatusType.RegionStatusType_StatusEffect;

        // When origin info is not wanted, the status row is destroyed rather than hidden, so the
        // next call that wants it creates it again.
        if (showOriginInfo)
        {
            if (!this.statusAnchor.ObjectCreated)
            {
                this.statusAnchor.CreateObject();
            }

            this.statusAnchor.Widget.SetData(effect);
        }
        else
        {
            if (this.statusAnchor.ObjectCreated)
            {
                this.statusAnchor.DestroyCreatedObject();
            }
        }

        HandleDescription();

        // The width follows the description label and the height is fixed at 150; UpdateDimensions
        // applies both to the root widget.
        this.mWidth = description.width;
        this.mHeight = 150;

        UpdateDimensions();

        SetDescriptionColor(effect.EffectType);
        this.SetScroll(needsScroll);
    }

    public void SetData(Region region, RegionStatusWidgetV7.RegionStatusType statusType, bool needsScroll = false)
    {
        this.region = region;
        this.statusType = statusType;
        this.effect = null;
        this.prefSuf = null;

        // The region overload always shows the status row; it has no option to hide it.
        if (!this.statusAnchor.ObjectCreated)
        {
            this.statusAnchor.CreateObject();
        }

        this.statusAnchor.Widget.SetData(region, statusType);
        HandleDescription();

        this.mWidth = description.width;
        this.mHeight = 150;

        UpdateDimensions();

        SetDescriptionColor(StatusEffectType.StatusEffectType_Generic);
        this.SetScroll(needsScroll);
    }

    public void SetData(AbstractActor.PrefixSuffixAction prefSuf, bool showOriginInfo, bool needsScroll = false)
    {
        this.region = null;
        this.effect = null;
        this.prefSuf = prefSuf;
        this.statusType = RegionStatusWidgetV7.RegionStatusType.RegionStatusType_PrefixSuffixAction;

        if (showOriginInfo)
        {
            if (!this.statusAnchor.ObjectCreated)
            {
                this.statusAnchor.CreateObject();
            }

            this.statusAnchor.Widget.SetData(prefSuf);
        }
        else
        {
            if (this.statusAnchor.ObjectCreated)
            {
                this.statusAnchor.DestroyCreatedObject();
            }
        }

        HandleDescription();

        this.mWidth = description.width;
        this.mHeight = 150;

        UpdateDimensions();

        SetDescriptionColor(StatusEffectType.StatusEffectType_Generic);
        this.SetScroll(needsScroll);
    }

    /// <summary>
    /// Produces an empty panel of a given size. The status row is hidden, the text is cleared and
    /// all sources are nulled, so LateUpdate does not rebuild the description. statusType is left
    /// unchanged because HandleDescription is not called.
    /// </summary>
    public void SetData(int width, int height, bool needsScroll = false)
    {
        if (!this.statusAnchor.ObjectCreated)
        {
            this.statusAnchor.CreateObject();
        }

        this.statusAnchor.Widget.gameObject.SetActive(false);

        this.description.text = string.Empty;
        this.description.SetDirty();

        this.effect = null;
        this.region = null;
        this.prefSuf = null;
        this.mWidth = width;
        this.mHeight = height;

        UpdateDimensions();

        SetDescriptionColor(StatusEffectType.StatusEffectType_Generic);
        this.SetScroll(needsScroll);
    }

    public void SetScroll(bool needsScroll)
    {
        this.scrollDrag.enabled = needsScroll;
        this.scrollCollider.enabled = needsScroll;
    }

    private void UpdateDimensions()
    {
        this.rootWidget.SetDimensions(mWidth, mHeight);
        this.rootWidget.SetDirty();
    }

    /// <summary>
    /// Buff shows the buff sprite with white text, Debuff the debuff sprite with red text, and DOT
    /// no sprite with red text. Every other type, including the Generic type the non-effect
    /// overloads pass, shows no sprite and white text.
    /// </summary>
    private void SetDescriptionColor(StatusEffectType effectType)
    {
        switch (effectType)
        {
            case StatusEffectType.StatusEffectType_Buff:
                buffSprite.enabled = true;
                debuffSprite.enabled = false;
                description.color = Color.white;
                break;
            case StatusEffectType.StatusEffectType_Debuff:
                buffSprite.enabled = false;
                debuffSprite.enabled = true;
                description.color = Color.red;
                break;
            case StatusEffectType.StatusEffectType_DOT:
                buffSprite.enabled = false;
                debuffSprite.enabled = false;
                description.color = Color.red;
                break;
            default:
                buffSprite.enabled = false;
                debuffSprite.enabled = false;
                description.color = Color.white;
                break;
        }
    }

    public override void LateUpdate()
    {
        // Only region-backed descriptions depend on state that can change while shown, such as
        // mana or relic counts, so only they are rebuilt each frame.
        if (region != null)
        {
            HandleDescription();
        }
    }

    /// <summary>
    /// When appendSourceName is true, the effect source's localized name and ": " are put in front
    /// of the effect text.
    /// </summary>
    private void HandleDescription(bool appendSourceName = false)
    {
        switch (this.statusType)
        {
            case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_StatusEffect:
                {
                    bool error = false;
                    string desc = "";
                    try
                    {
                        // An empty short description yields the localized fallback description
                        // when fallbacks are enabled, and null otherwise. A non-empty one is
                        // looked up through ContentStrings.
                        desc = string.IsNullOrEmpty(this.effect.ShortDescription) ? (UseFallbackDescriptions ? effect.StatModSourceDescriptionLocalize : null) : ContentStrings.T(effect.ShortDescription);
                    }
                    catch
                    {
                        // If the lookup throws, the error is logged and the error flag makes the
                        // rest of this case skip, so the label text is not updated.
                        Logger.Error(string.Format("Could not parse Short Description {0} for {1}", effect.Name, effect.ShortDescription));
                        desc = effect.StatModSourceName  + " TICKER ERROR";
                        error = true;
                    }

                    if (!error)
                    {
                        // A leading '!' marker is removed together with the character after it, so
                        // "! Deal 2" becomes "Deal 2".
                        if (!string.IsNullOrEmpty(desc) && desc[0] == '!')
                        {
                            desc = desc.Substring(2);
                        }

                        if (!string.IsNullOrEmpty(desc))
                        {
                            Modification mod = this.effect as Modification;
                            // Example: "Gain (%c=3) armor". The text between "(%c" and ")" is
                            // "=3"; it is removed from desc, leaving "Gain (%c) armor", and
                            // becomes "3" after its first character is dropped. The modification's
                            // ValueString is used if it is non-empty, and "3" otherwise. Leading
                            // minus signs are stripped, so "-2" becomes "2", and then "(%c)" is
                            // replaced, giving "Gain 3 armor".
                            if (mod != null && desc.Contains("(%c"))
                            {
                                string mean = string.Empty;
                                if (desc.Contains("%c="))
                                {
                                    int startIndex = desc.IndexOf("(%c") + 3;
                                    int endIndex = desc.IndexOf(")", startIndex);

                                    mean = desc.Substring(startIndex, endIndex - startIndex);
                                    desc = desc.Replace(mean, string.Empty);
                                    mean = mean.Substring(1);
                                }

                                string valueString = mod.ValueString;

                                if (string.IsNullOrEmpty(valueString))
                                {
                                    valueString = mean;
                                }

                                if (!string.IsNullOrEmpty(valueString))
                                {
                                    // remove any negative signs...
                                    valueString = valueString.TrimStart("-".ToCharArray());
                                }

                                desc = desc.Replace("(%c)", valueString);
                            }

                            // Only the first (%f{...}) placeholder is handled. The expression runs
                            // from the first "{" to the next "})". Example: "Deal (%f{[x.Power] *
                            // 2}) damage" gives the expression "[x.Power] * 2".
                            if (desc.Contains("(%f{"))
                            {
                                string expression = desc.Substring(desc.IndexOf("{") + 1);
                                expression = expression.Substring(0, expression.IndexOf("})"));

                                string tmpString = null;
                                List<string> parameters = new List<string>();

                                // Collects the text inside each [...] as a parameter name; the
                                // example above yields the single parameter "x.Power". Characters
                                // outside brackets are skipped.
                                for (int i = 0; i < expression.Length; ++i)
                                {
                                    if (tmpString == null && expression[i] == '[')
                                    {
                                        tmpString = string.Empty;
                                    }
                                    else if (tmpString != null)
                                    {
                                        if (expression[i] == ']')
                                        {
                                            parameters.Add(tmpString);
                                            tmpString = null;
                                        }
                                        else
                                        {
                                            tmpString += expression[i].ToString();
                                        }
                                    }
                                }

                                // NCalc treats [name] as a parameter reference. Each parameter is
                                // resolved through GetValue, and a null result becomes 0. With
                                // Power at 4 the result is 8, and the whole "(%f{...})" token is
                                // replaced by it, giving "Deal 8 damage".
                                Expression expr = new Expression(expression);
                                for (int i = 0; i < parameters.Count ; ++i)
                                {
                                    object value = GetValue(parameters[i]);
                                    expr.Parameters[parameters[i]] = value == null ? 0 : value;
                                }

                                object someVal = expr.Evaluate();

                                desc = desc.Replace(string.Format("(%f{{{0}}})", expression), someVal.ToString());
                            }
                        }

                        string duration = string.Empty;

                        // A duration of 1 adds " (1 round)" and 3 adds " (3 rounds)". Zero or
                        // negative durations add nothing.
                        if (this.effect.Duration > 0)
                        {
                            duration = string.Format(" ({0} {1})", this.effect.Duration, this.effect.Duration > 1 ? Strings.T("rounds") : Strings.T("round"));
                        }

                        string sourceName = string.Empty;

                        if (appendSourceName)
                        {
                            sourceName = this.effect.Source.NameLocalize + ": ";
                        }

                        this.description.text = string.Format("{0}{1}{2}", sourceName, desc, duration);
                    }
                }
                break;
            case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_PrefixSuffixAction:
                {
                    string desc = Strings.T("On Next Attack");
                    desc += ": ";
                    // Builds "On Next Attack: " followed by each localized short description,
                    // joined with ", ". The fallback flag is passed on to the action so it can
                    // supply fallback text.
                    var descriptions = this.prefSuf.action.AllShortDescriptions(UseFallbackDescriptions);

                    for (int i = 0; i < descriptions.Length; ++i)
                    {
                        desc += Strings.T(descriptions[i]) + (i < descriptions.Length - 1 ? ", " : string.Empty);
                    }

                    this.description.text = desc;
                }
                break;
            case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_ManaWell:

				// The well counts as exhausted when its mana is below 1 or its state is off, even
				// if mana remains.
				if (region.ManaWell.CurrentMana < 1 || region.ManaWell.CurrentState == ManaWell.ManaWellState.ManaWellState_Off)
				{
					this.description.text = Strings.T("Mana Well Exhausted");
				}
				else
				{
                	this.description.text = Strings.T("Mana Well:{0} Mana", region.ManaWell.CurrentMana);
				}
                break;
            case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Relic:
                this.description.text = Strings.T("{0} Inactive Relics in this region.", region.inactiveRelics.Count);
                break;
            case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Construct:
                this.description.text = Strings.T("Construct").ToUpperInvariant();
                break;
            case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Capture:
                {
                    StringBuilder desc = new StringBuilder();
                    desc.Append(Strings.T("Capturable By"));
                    desc.Append(": ");

                    // Armies are offset by one: index armyIdx is tested with IsCaptureZoneForArmy
                    // while the name comes from Armies[armyIdx + 1], so Armies[0] is never listed.
                    // With three armies, indices 0 and 1 are checked and paired with Armies[1] and
                    // Armies[2].
                    for (int armyIdx = 0; armyIdx < GameModelAccessors.Model.Armies.Count - 1; ++armyIdx)
                    {
                        Army army = GameModelAccessors.Model.Armies[armyIdx + 1];

                        if (region.IsCaptureZoneForArmy(armyIdx))
                        {
                            desc.Append(army.ArmyName);
                            desc.Append(", ");
                        }
                    }

                    this.description.text = desc.ToString();
                }
                break;
        }

        // The label is marked dirty so that the new text is rebuilt for display.
        this.description.SetDirty();
    }

    /// <summary>
    /// Resolves a dotted path such as "x.Power.Value". It splits on '.' with empty parts dropped
    /// and hands the first two parts to GetMemberValue, using the current effect as the source. It
    /// then follows each remaining part through CoreReflection.Get. A null midway logs the member
    /// name and returns null. The path needs at least two parts.
    /// </summary>
    private object GetValue(string parameter)
    {
        List<string> parameterDetails = new List<string>(parameter.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries));

        string fieldName = parameterDetails[1];
        object value = GetMemberValue(parameterDetails[0], parameterDetails[1], this.effect);
        parameterDetails.RemoveAt(0);
        parameterDetails.RemoveAt(0);

        while (parameterDetails.Count > 0)
        {
            if (value == null)
            {
                Logger.Error("Encountered NULL value looking for member " + fieldName);
                return null;
            }

            fieldName = parameterDetails[0];
            value = CoreReflection.Get(value, fieldName);
            parameterDetails.RemoveAt(0);
        }

        return value;
    }

    private object GetMemberValue(string key, string member, object source)
    {
        // Key "x" reads the member from the given source, which is the effect. Key "g" reads the
        // named static property of GameModelAccessors. Any other key logs a warning and returns
        // null, and the caller turns null into 0 in the expression.
        if (key == "x")
        {
            if (source == null)
            {
                Logger.Error("Encountered NULL source object, requesting member " + member);
                return null;
            }
            return CoreReflection.Get(source, member);
        }
        else if (key == "g")
        {
            System.Type type = typeof(GameModelAccessors);
            System.Reflection.PropertyInfo field = type.GetProperty(member);

            if (field == null)
            {
                Logger.Error("Could not find global field " + member);
                return null;
            }

            return field.GetValue(type, null);
        }

		Logger.Warn("Unknown MemberKey " + key);
        return null;
    }
}
