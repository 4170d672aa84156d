/*
 * Sorts one integer code into a category by numeric range and derives a root code and selection
 * details from it. The constructor does all the classifying once: negative codes become invalid,
 * then the exact values in NUB_CODES are matched, and only then are the range bands tested. Codes
 * that fall in no band keep the default value of OIDCodeType. The read-only properties then
 * combine the stored type with the raw code, often its last decimal digit, to answer what part of
 * a card was selected.
 */
using UnityEngine;
using ZENVORIA.Logging;

public class OIDCode {
    /// <summary>
    /// Used by the index getters when a code passes its category check but its index cannot be
    /// worked out.
    /// </summary>
    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("OIDCodeInterpreter");

    /// <summary>
    /// Each of these values lies inside a golem attack band (for example 24017 is in 24001–32000).
    /// Because the constructor matches them first, they never become Golem codes.
    /// </summary>
    public int[] NUB_CODES = new int[]{32024, 24017, 32021, 40019, 32032, 24019, 32017, 40032, 24024, 32019, 24021, 24032};

	private int code;
	/// <summary>
	/// Equals code except for Golem codes, which are reduced into 1–8000, and Relic codes, whose
	/// last digit is replaced by 1.
	/// </summary>
	private int rootCode;
	private OIDCodeType type;
	/// <summary>
	/// Stays None unless the code falls in the control-card band.
	/// </summary>
	private ControlCardButton controlCardButton = ControlCardButton.ControlCard_None;


	public OIDCode(int code) {
		this.code = code;
		rootCode = code;

		// A negative code returns early, so rootCode keeps the negative value and no range test
		// runs.
		if(code < 0) {
			type = OIDCodeType.OIDCode_Invalid;
			return;
		}

        // This is a linear scan, and it must stay before the range checks or these codes would be
        // classified as Golem.
        for (var i = 0; i < NUB_CODES.Length; i++) {
            if (NUB_CODES[i] == code) {
                type = OIDCodeType.OIDCode_TEMP_NUB;
                return;
            }
        }

		// The Golem span holds eight bands, each 8000 wide: name, two move bands, four attack
		// bands and knight.
		if(code >= GOLEM_NAME_START && code <= GOLEM_KNIGHT_END) {
			type = OIDCodeType.OIDCode_Golem;
			// Repeatedly subtracting 8000 maps any band back to its name offset. For example,
			// 35005 becomes 27005, then 19005, 11005 and finally 3005. Because the test is strict,
			// 16000 stops at 8000.
			while(rootCode > GOLEM_NAME_END) {
				rootCode -= GOLEM_NAME_END;
			}
		}
		else if((code >= REGION_FRONT_START && code <= REGION_FRONT_END) || (code >= REGION_BACK_START && code <= REGION_BACK_END)) {
			type = OIDCodeType.OIDCode_Region;
		}
		else if(code >= RELIC_MISC_START && code <= RELIC_MISC_END) {
			type = OIDCodeType.OIDCode_Relic;
			// For example, 90456 has last digit 6, so it becomes 90450 and then 90451. Every
			// ability code of one relic therefore shares the root ending in 1.
			int lastDigit = rootCode % 10;
			rootCode -= lastDigit;
			rootCode++;
		}
		else if(code >= EQUIPMENT_START && code <= EQUIPMENT_END) {
			type = OIDCodeType.OIDCode_Equipment;
		}
		else if(code >= CONTROL_CARD_START && code <= CONTROL_CARD_END) {
			type = OIDCodeType.OIDCode_ControlCard;
			// The cast relies on ControlCardButton members having numeric values equal to the
			// codes 89501–89529. A code with no matching member still casts, but the result is an
			// unnamed enum value.
			controlCardButton = (ControlCardButton)code;
		}
		else if(code >= LOGO_START && code <= LOGO_END) {
			type = OIDCodeType.OIDCode_Logo;
		}
        else if (code >= BANNER_CLIP_START && code <= BANNER_CLIP_END)
        {
            type = OIDCodeType.OIDCode_BannerClip;
        }
	}

	public int ActualCode {
		get {
			return code;
		}
	}

	public int RootCode {
		get {
			return rootCode;
		}
	}

	public OIDCodeType CodeType {
		get {
			return type;
		}
	}

	public ControlCardButton ControlCardButton {
		get {
			return controlCardButton;
		}
	}

	/// <summary>
	/// This is true only when the constructor's loop did not change rootCode, which means the code
	/// is in 1–8000.
	/// </summary>
	public bool GolemNameSelected {
		get {
			if(type != OIDCodeType.OIDCode_Golem) {
				return false;
			}

			return rootCode == code;
		}
	}

	public bool MoveSelected {
		get {
			if(type != OIDCodeType.OIDCode_Golem) {
				return false;
			}

			return (code >= GOLEM_MOVE_START && code <= GOLEM_MOVE_END);
		}
	}

	/// <summary>
	/// This maps move band one to 0 and band two to 1. For example, 17000 gives 1, and a non-move
	/// code gives -1.
	/// </summary>
	public int MoveIndexSelected {
		get {
			if(!MoveSelected) {
				return -1;
			}

			if(code >= GOLEM_MOVE_ONE_START && code <= GOLEM_MOVE_ONE_END) {
				return 0;
			}
			else if(code >= GOLEM_MOVE_TWO_START && code <= GOLEM_MOVE_TWO_END) {
				return 1;
			}
			else {
				log.Error("Move type was selected, but type could not be identified " + code);
				return -1;
			}
		}
	}

	public bool AttackSelected {
		get {
			if(type != OIDCodeType.OIDCode_Golem) {
				return false;
			}

			return (code >= GOLEM_ATTACK_START && code <= GOLEM_ATTACK_END);
		}
	}

	/// <summary>
	/// This gives the attack band number counted from 0. For example, 45000 falls in 40001–48000
	/// and gives 2.
	/// </summary>
	public int AttackIndexSelected {
		get {
			if(!AttackSelected) {
				return -1;
			}

			if(code >= GOLEM_ATTACK_ONE_START && code <= GOLEM_ATTACK_ONE_END) {
				return 0;
			}
			else if(code >= GOLEM_ATTACK_TWO_START && code <= GOLEM_ATTACK_TWO_END) {
				return 1;
			}
			else if(code >= GOLEM_ATTACK_THREE_START && code <= GOLEM_ATTACK_THREE_END) {
				return 2;
			} else if(code >= GOLEM_ATTACK_FOUR_START && code <= GOLEM_ATTACK_FOUR_END) {
				return 3;
			}
			else {
				log.Error("Attack type was selected, but type could not be identified " + code);
				return -1;
			}
		}
	}

	public bool KnightSelected {
		get {
			if(type != OIDCodeType.OIDCode_Golem) {
				return false;
			}

			return code >= GOLEM_KNIGHT_START && code <= GOLEM_KNIGHT_END;
		}
	}

	public bool RelicSelected {
		get {
			if(type != OIDCodeType.OIDCode_Relic) {
				return false;
			}
			return (code >= RELIC_MISC_START && code <= RELIC_MISC_END);
		}
	}

	public bool EquipmentSelected {
		get {
			if(type != OIDCodeType.OIDCode_Equipment) {
				return false;
			}
			return (code >= EQUIPMENT_START && code <= EQUIPMENT_END);
		}
	}

	/// <summary>
	/// This is true for Relic codes whose last digit is 3–9, which overlaps RelicAbilitySelected
	/// for those digits.
	/// </summary>
	public bool ConstructSelected {
		get {
			if(type != OIDCodeType.OIDCode_Relic) {
				return false;
			}

			int lastDigit = code % 10;

			return (code >= RELIC_MISC_START && code <= RELIC_MISC_END && lastDigit >= 3);
		}
	}

	public bool RelicAbilitySelected {
		get {
			if(type != OIDCodeType.OIDCode_Relic) {
				return false;
			}

			int lastDigit = code % 10;

			return (code >= RELIC_MISC_START && code <= RELIC_MISC_END && lastDigit >= 1);
		}
	}
    
	/// <summary>
	/// This returns the last digit minus 1, so 90452 gives 1, while a last digit of 0 gives -1
	/// without logging.
	/// </summary>
	public int RelicAbilityIndexSelected {
		get {
			if(type != OIDCodeType.OIDCode_Relic) {
				return -1;
			}

			int lastDigit = code % 10;

			if(code >= RELIC_MISC_START && code <= RELIC_MISC_END) {
				return lastDigit-1;
			}
			else {
				log.Error("Relic Ability type was selected, but type could not be identified " + code);
				return -1;
			}
		}
	}
	
	public bool EquipmentAbilitySelected {
		get {
			if(type != OIDCodeType.OIDCode_Equipment) {
				return false;
			}

			int lastDigit = code % 10;

			return (code >= EQUIPMENT_START && code <= EQUIPMENT_END && lastDigit >= 1);
		}
	}
	
	/// <summary>
	/// This works the same way as the relic index: 120007 gives 6, and a last digit of 0 gives -1.
	/// </summary>
	public int EquipmentAbilityIndexSelected {
		get {
			if(type != OIDCodeType.OIDCode_Equipment) {
				return -1;
			}

			int lastDigit = code % 10;

			if(code >= EQUIPMENT_START && code <= EQUIPMENT_END) {
				return lastDigit-1;
			}
			else {
				log.Error("Equipment Ability type was selected, but type could not be identified " + code);
				return -1;
			}
		}
	}

	/// <summary>
	/// Only last digits 4–9 give an index (90455 gives 2). A digit of 3 counts as ConstructSelected
	/// here but still returns -1 with a warning.
	/// </summary>
	public int ConstructAbilityIndexSelected {
		get {
			if(type != OIDCodeType.OIDCode_Relic) {
				return -1;
			}

			int lastDigit = code % 10;

			if(code >= RELIC_MISC_START && code <= RELIC_MISC_END && lastDigit > 3) {
				return lastDigit-3;
			}
			else {
				log.Warn("Construct Ability type was selected, but type could not be identified " + code);
				return -1;
			}
		}
	}
    
	public bool BannerClipSelected {
		get {
			if(type != OIDCodeType.OIDCode_BannerClip) {
				return false;
			}

			return code >= BANNER_CLIP_START && code <= BANNER_CLIP_END;
		}
	}

	private const int GOLEM_NAME_START = 1;
	private const int GOLEM_NAME_END = 8000;

	public const int GOLEM_MOVE_ONE_START = 8001;
	private const int GOLEM_MOVE_ONE_END = 16000;

	public const int GOLEM_MOVE_TWO_START = 16001;
	private const int GOLEM_MOVE_TWO_END = 24000;

	private const int GOLEM_MOVE_START = 8001;
	private const int GOLEM_MOVE_END = 24000;

	public const int GOLEM_ATTACK_ONE_START = 24001;
	private const int GOLEM_ATTACK_ONE_END = 32000;

	public const int GOLEM_ATTACK_TWO_START = 32001;
	private const int GOLEM_ATTACK_TWO_END = 40000;

	public const int GOLEM_ATTACK_THREE_START = 40001;
	private const int GOLEM_ATTACK_THREE_END = 48000;

	public const int GOLEM_ATTACK_FOUR_START = 48001;
	private const int GOLEM_ATTACK_FOUR_END = 56000;

	private const int GOLEM_ATTACK_START = 24001;
	private const int GOLEM_ATTACK_END = 56000;
	
	public const int GOLEM_KNIGHT_START = 56001;
	private const int GOLEM_KNIGHT_END = 64000;

	private const int LOGO_START = 64001;
	private const int LOGO_END = 72000;

	private const int GOLEM_FLAG_START = 89001;
	private const int GOLEM_FLAG_END = 89500;

	public const int CONTROL_CARD_START = 89501;
	public const int CONTROL_CARD_END = 89529;

	/// <summary>
	/// This dice sub-range sits inside the control-card band 89501–89529.
	/// </summary>
	public const int CONTROL_CARD_DICE_START = 89516;
	public const int CONTROL_CARD_DICE_END = 89525;
    
	public const int BANNER_CLIP_START = 89601;
	public const int BANNER_CLIP_END = 89800;
	
	private const int RELIC_MISC_START = 90001;
	private const int RELIC_MISC_END = 100000;

	private const int EQUIPMENT_START = 120001;
	private const int EQUIPMENT_END = 130000;

	private const int REGION_FRONT_START = 100001;
	private const int REGION_FRONT_END = 110000;

	private const int REGION_BACK_START = 110001;
	private const int REGION_BACK_END = 112000;


	public override string ToString ()
	{
		// Every listed property is evaluated, so formatting a Relic code whose last digit is 3 or
		// less logs the ConstructAbilityIndexSelected warning.
		return string.Format ("[OIDCode: ActualCode={0}, RootCode={1}, CodeType={2}, ControlCardButton={3}, GolemNameSelected={4}, MoveSelected={5}, MoveIndexSelected={6}, AttackSelected={7}, AttackIndexSelected={8}, KnightSelected={9}, RelicSelected={10}, EquipmentSelected={11}, ConstructSelected={12}, RelicAbilitySelected={13}, RelicAbilityIndexSelected={14}, EquipmentAbilitySelected={15}, EquipmentAbilityIndexSelected={16}, ConstructAbilityIndexSelected={17}]", ActualCode, RootCode, CodeType, ControlCardButton, GolemNameSelected, MoveSelected, MoveIndexSelected, AttackSelected, AttackIndexSelected, KnightSelected, RelicSelected, EquipmentSelected, ConstructSelected, RelicAbilitySelected, RelicAbilityIndexSelected, EquipmentAbilitySelected, EquipmentAbilityIndexSelected, ConstructAbilityIndexSelected);
	}
}
