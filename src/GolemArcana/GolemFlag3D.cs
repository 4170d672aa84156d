using UnityEngine;
using Parse;

using System;
using System.Xml.Serialization;
using System.Collections;

using Ionic.Zip;
using Logger = ZENVORIA.Logging.Logger;

namespace GolemArcana
{
	/// <summary>
	/// 3D Objects Used To Show The Flags Of Golems/Constructs In The Game
	/// </summary>
	public class GolemFlag3D : MonoBehaviour
	{
		/// <summary>
		/// Class Used To Log Messages About Actor.Golem.Flag
		/// </summary>
		private static ZENVORIA.Logging.ILog log = Logger.GetLogger("Actor.Golem.Flag");
        
		/// <summary>
		/// The Group Object That Holds All Our Unique Flag Objects
		/// </summary>
		public GameObject flagGroup;

		/// <summary>
		/// The Renderer Of The Flag, Tinted With The Army Color
		/// </summary>
		public Renderer flagRenderer;

		/// <summary>
		/// The Default Flag That Represents The Player's Faction
		/// </summary>
		public GameObject flag;

		/// <summary>
		/// The Mesh Renderer Used To Draw The Army's Sigil
		/// </summary>
		public MeshRenderer sigilRenderer;

		/// <summary>
		/// The Number Drawn On The Golem's Flag
		/// </summary>
		public TextMesh golemNumber;

		/// <summary>
		/// The Group That Holds All Our Unique To Hit Objects
		/// </summary>
		public GameObject toHitGroup;

		/// <summary>
		/// Object Containing The UI Element Used To Display The To-Hit Number For An Attack
		/// A 3D Representation Is Shown Above A Golem's Flag If That Golem Would Be Hit By
		/// An Attack. The 3D Representation Is Not Affected By Other World Transforms Or
		/// Collisions.
		/// </summary>
		public TextMesh toHitNumber;

		/// <summary>
		/// Group That Holds Our Unique Construct Objects
		/// </summary>
		public GameObject constructGroup;

		/// <summary>
		/// UI Object Used To Show A Construct's Portrait Frame
		/// </summary>
		public MeshRenderer constructPortraitFrameRenderer;

		/// <summary>
		/// UI Object Used To Show A Construct's Portrait
		/// </summary>
		public MeshRenderer constructPortraitRenderer;

		/// <summary>
		/// The Construct Object Whose Portrait Is Shown By <see cref="constructPortraitRenderer"/>.
		/// Null If This Flag Belongs To A Regular Golem
		/// </summary>
		private Construct construct;

		/// <summary>
		/// Root object of the 3D health bar shown above the flag.
		/// </summary>
		[SerializeField]
		private GameObject healthBar3DObject;


		/// <summary>
		/// Transform Of The Object Used To Display The Green Fill Of The Health Bar
		/// </summary>
		[SerializeField]
		private Transform healthBarFillTransform;

		/// <summary>
		/// Transform of the Health Bar Shown Above A Golem's Or Construct's Flag In 3D
		/// </summary>
		[SerializeField]
		private Transform healthBarTransform;

		/// <summary>
		/// Transform of the hit chance display; SetData reparents it onto the golem or construct
		/// chance mount.
		/// </summary>
		[SerializeField]
		private Transform chanceTransform;

		/// <summary>
		/// Parent for the health bar when this flag shows a construct; the golem mount is used
		/// otherwise.
		/// </summary>
		[SerializeField]
		private Transform constructHealthBarMount;

		[SerializeField]
		private Transform golemHealthBarMount;

		/// <summary>
		/// Parent for the chance display when this flag shows a construct; the golem mount is used
		/// otherwise.
		/// </summary>
		[SerializeField]
		private Transform constructChanceMount;

		[SerializeField]
		private Transform golemChanceMount;


		/// <summary>
		/// Golem To Whom This Flag Belongs
		/// </summary>
		private Golem myGolem;

		/// <summary>
		/// Whether Or Not We Should Force A Refresh Of Our Flag 3D Object
		/// </summary>
		private bool forceRefresh;

		/// <summary>
		/// Last Known Golem CurrentHealth
		/// </summary>
		private int lastHealth = -100000;

		/// <summary>
		/// Number Of Frames Which Have Executed Since This 3D Object Was Fully Initialized
		/// </summary>
		private uint frameCount;


		/// <summary>
		/// Per-instance copy of the flag material, created on first tint through Renderer.material
		/// and destroyed in OnDestroy.
		/// </summary>
		private Material myMaterial;

		/// <summary>
		/// Fill scale and depth captured in SetData; LateUpdate scales the fill from these, so -1
		/// means SetData has not run yet.
		/// </summary>
		private float startingFillXScale = -1f;

		private float startingFillYScale = -1f;

		private float startingZPosition = -1f;

        
		/// <summary>
		/// Property To Get Our Values In <see cref="construct"/>
		/// </summary>
		public Construct GetConstruct()
		{
			return this.construct;
		}


		/// <summary>
		/// Read/Write Property To Indicate Whether This Flag Is Meant For A <see cref="Construct"/>
		/// </summary>
		/// <returns>Flag If We Will Display Data For A Construct Object</returns>
		public bool IsConstruct { get; set; }


		/// <summary>
		/// Event Called When An Instance Of This Script Object Becomes Active In The World
		/// </summary>
		private void Awake()
		{
			// The sigil stays hidden until its texture arrives in AssignSigilTexture.
			this.sigilRenderer.enabled = false;
		}

		private void OnDestroy()
		{
			// Renderer.material makes a copy that Unity does not release with the renderer, so the
			// copy made for tinting is destroyed here.
			if (this.myMaterial != null)
			{
				DestroyImmediate(this.myMaterial);
				this.myMaterial = null;
			}
		}


		/// <summary>
		/// Sets The Golem This 3D Object Is Meant To Show Data For
		/// </summary>
		public void SetData(Golem golem)
		{
			if (golem == null)
			{
				log.Error("Flag3D expects a valid Golem");

				// Removes only this component, not its GameObject.
				Destroy(this);

				return;
			}

			// Makes the next LateUpdate redraw the health bar and sigil at once instead of waiting
			// for the periodic refresh.
			this.forceRefresh = true;

			this.myGolem = golem;

			this.construct = golem as Construct;

			// IsConstruct must be set before SetFlagForFaction, which reads it to pick the flag or
			// construct layout.
			this.IsConstruct = (this.construct != null);

			this.SetFlagForFaction(golem.Army);

			this.constructGroup.gameObject.SetActive(this.IsConstruct);

			// Captured each time SetData runs; calling it again after LateUpdate has shrunk the
			// fill would record the shrunk scale as full.
			this.startingFillXScale = this.healthBarFillTransform.localScale.x;
			this.startingFillYScale = this.healthBarFillTransform.localScale.y;
			this.startingZPosition = this.healthBarFillTransform.localPosition.z;

			if (this.IsConstruct)
			{
				// The portrait loads asynchronously, so the renderer keeps its previous texture
				// until the callback runs.
				TextureManager.RequestConstructPortraitTexture(golem.Prefab, delegate(Texture2D texture) {
					this.constructPortraitRenderer.material.mainTexture = texture;
					this.constructPortraitRenderer.material.color = Color.white;
				});
				this.constructPortraitFrameRenderer.material.color = golem.Army.ArmyColor;

				this.healthBarTransform.parent = this.constructHealthBarMount;
				this.chanceTransform.parent = this.constructChanceMount;
			}
			else
			{
				this.healthBarTransform.parent = this.golemHealthBarMount;
				this.chanceTransform.parent = this.golemChanceMount;
			}

			// After reparenting, local transforms are reset so the bar and chance display sit
			// exactly on the new mount.
			this.healthBarTransform.localScale = this.chanceTransform.localScale = Vector3.one;
			this.healthBarTransform.localPosition = this.chanceTransform.localPosition = Vector3.zero;
			this.healthBarTransform.localRotation = this.chanceTransform.localRotation = Quaternion.identity;

			this.golemNumber.text = golem.FlagNumber.ToString();
			// Constructs show a portrait instead of a number.
			this.golemNumber.gameObject.SetActive(!this.IsConstruct);

			this.toHitGroup.SetActive(false);
		}

		private void SetFlagForFaction(Army army)
		{
			if (this.IsConstruct)
			{
				this.golemNumber.gameObject.SetActive(false);
				this.flag.SetActive(false);
			}
			else
			{
				this.flag.SetActive(true);

				if (this.myMaterial == null)
				{
					this.myMaterial = this.flagRenderer.material;
				}

				this.myMaterial.color = army.ArmyColor;
			}

			// A non-negative sigil index in the banner data takes priority; otherwise the declared
			// faction's sigil is used, offset into the banner table. With neither, no sigil is
			// requested and the sigil stays hidden.
			int sigil = army.ArmyMakeup.bannerData[3];
			Faction faction = army.ArmyMakeup.declaredFaction;

			if (sigil >= 0)
			{
				BannerUtils.GetBannerData(sigil, BannerPart.BannerPart_Sigil, this.SigilDataLoaded);
			}
			else if (faction != Faction.Faction_None)
			{
				int index = (int)faction + BannerUtils.FACTION_INDEX_OFFSET;

				BannerUtils.GetBannerData(index, BannerPart.BannerPart_Sigil, this.SigilDataLoaded);
			}
		}

		/// <summary>
		/// Called When Our Sigil Data Is Loaded
		/// </summary>
		private void SigilDataLoaded(Hashtable data)
		{
			// Falls back to the "Default" sigil texture when no banner data is returned.
			string filename = "Default";

			if (data != null)
			{
				filename = (string)data["Filename"];
			}

			TextureManager.RequestBannerSigilTexture(filename, this.AssignSigilTexture);
		}

		/// <summary>
		/// Called When Our Sigil Texture Is Loaded
		/// </summary>
		private void AssignSigilTexture(Texture2D texture)
		{
			this.sigilRenderer.material.mainTexture = texture;
			this.sigilRenderer.enabled = true;
			// Forces the next LateUpdate to run ToggleSigil so visibility is applied right away.
			this.forceRefresh = true;
		}


		/// <summary>
		/// A value of -1 hides the to-hit display; any other value is shown as text.
		/// </summary>
		public void SetToHitNumber(int value)
		{
			if (value == -1)
			{
				this.toHitGroup.SetActive(false);
			}
			else
			{
				this.toHitGroup.SetActive(true);
				this.toHitNumber.text = value.ToString();
			}
		}

		/// <summary>
		/// Event Called At End Of Each Frame Object Exists
		/// </summary>
		private void LateUpdate()
		{
			// Health is polled every 29th frame of this object, or at once after a forced refresh,
			// and the bar is rebuilt only when health has changed. lastHealth starts far below any
			// real value so the first check always draws.
			if (this.forceRefresh || ((this.frameCount % 29) == 0))
			{
				if (this.myGolem != null && this.myGolem.CurrentHealth != this.lastHealth)
				{
					this.lastHealth = this.myGolem.CurrentHealth;

					float percentage = this.myGolem.CurrentHealthPercentage;
					// The fill shrinks from its right end while its left edge stays fixed.
					// Example: a full width of 2 at 50% gives scaleX 1 and offsetX -0.5.
					float scaleX = this.startingFillXScale * percentage;

					float offset = scaleX - this.startingFillXScale;
					float offsetX = offset * 0.5f;

					this.healthBarFillTransform.localScale = new Vector3(scaleX, this.startingFillYScale, 1f);
					this.healthBarFillTransform.localPosition = new Vector3(offsetX, 0f, this.startingZPosition);
				}
			}
            
			// Only Show Sigil & Number if we are not a construct
			if (!this.IsConstruct)
			{
				// Every 150 Frames Refresh Which Of Sigil And Number Is Visible
				if (this.forceRefresh || (Time.frameCount % 150) == 0)
				{
					this.ToggleSigil();
				}
			}
            
			this.frameCount++;
			this.forceRefresh = false;
		}

		/// <summary>
		/// Shows Either The Sigil Or The Golem Number Depending On The Current Frame
		/// </summary>
		private void ToggleSigil()
		{
			// Sigil is hidden only on frames divisible by 300. Since ToggleSigil runs on multiples
			// of 150, the number shows between one 300th frame and the next 150th, and the sigil
			// between that 150th frame and the next 300th. A forced refresh on any other frame
			// shows the sigil.
			bool sigilVisibility = (Time.frameCount % 300) != 0;

			this.sigilRenderer.enabled = sigilVisibility;
			this.golemNumber.gameObject.SetActive(!sigilVisibility);
		}


		/// <summary>
		/// Sets The Flag Number For This Specific 3D Flag Object. Each Object In The Game Has
		/// A Seperate <see cref="GolemFlag3D"/> Object With A Unique <see cref="GolemFlag3D.golemNumber"/>
		/// </summary>
		/// <param name="flagNumber">New Flag Number To Set For This 3D Flag Object</param>
		public void SetFlagNumber(int flagNumber)
		{
			this.golemNumber.text = flagNumber.ToString();
		}

		/// <summary>
		/// Computes Our OID For This 3D Flag Object
		/// </summary>
		public int DisambiguationOID
		{
			get
			{
				// Returns -1 when there is no golem, no army, or no banner clip.
				if (this.myGolem == null || this.myGolem.Army == null || this.myGolem.Army.BannerClip == MagicClipDef.MagicClipDef_None)
				{
					return -1;
				}

				// Each banner clip owns a block of 25 ids after the start value, and flag numbers
				// index within the block starting at 1. Example: clip 2, flag 3 gives 89601 + 25 +
				// 2 = 89628.
				int startingBannerOffset = OIDCode.BANNER_CLIP_START;
				int bannerOffset = ((int)this.myGolem.Army.BannerClip - 1) * 25;// 25 OIDs Are Reserved For Each Banner
				int golemOffset = this.myGolem.FlagNumber - 1;

				return startingBannerOffset + bannerOffset + golemOffset;
			}
		}
	}
}
