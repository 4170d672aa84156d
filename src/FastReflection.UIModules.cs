/*
 * Lets callers read and write single members of UI modules, Unity components and a static video
 * helper through one object-typed interface. Each nested class overrides Call, Get and Set from
 * the base reflector and is bound by its own code to exactly one member. No method here reads the
 * index argument. Values travel boxed as object: Get boxes the member, and Set unboxes or casts it
 * back, so a value of the wrong type throws InvalidCastException. Instances are cast with `as`, so
 * a null or wrong-typed instance becomes null and the member access throws NullReferenceException.
 * The accessors declare no fields, so the only shared state is the static video-helper members.
 */
using UnityEngine;
using System;

public partial class FastReflection : ActionEngine.FastReflectionBase
{
	/// <summary>
	/// Exposes the onlyPoolWithParent member of a UIModule as a boxed bool.
	/// </summary>
	private class UIModuleonlyPoolWithParentSystemBoolean : ActionEngine.PsuedoReflector
	{
		/// <summary>
		/// The accessor holds no state, so one instance can serve any number of UIModule objects.
		/// </summary>
		public UIModuleonlyPoolWithParentSystemBoolean(){}
		
		/// <summary>
		/// A member accessor has nothing to invoke, so Call ignores both arguments and returns
		/// null.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		/// <summary>
		/// The `as` cast turns a non-UIModule instance into null, so reading the member then throws
		/// NullReferenceException instead of InvalidCastException.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return (instance as UIModule).onlyPoolWithParent;
		}

		/// <summary>
		/// The value must be a boxed bool. A boxed int such as 1 throws InvalidCastException rather
		/// than becoming true, and null throws NullReferenceException when it is unboxed.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as UIModule).onlyPoolWithParent = (bool)value;
		}
	}

	/// <summary>
	/// Exposes the priority member of a UIModule, passed both ways as a boxed bool.
	/// </summary>
	private class UIModuleprioritySystemBoolean : ActionEngine.PsuedoReflector
	{
		public UIModuleprioritySystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		/// <summary>
		/// The result comes back boxed, so a caller reads it with (bool) and never with a numeric
		/// unbox.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return (instance as UIModule).priority;
		}

		public override void Set(object instance, int index, object value)
		{
			(instance as UIModule).priority = (bool)value;
		}
	}

	/// <summary>
	/// Exposes the manager reference of a UIModule without any boxing.
	/// </summary>
	private class UIModulemanagerUIManager : ActionEngine.PsuedoReflector
	{
		public UIModulemanagerUIManager(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			return (instance as UIModule).manager;
		}

		/// <summary>
		/// This is a reference cast, so null passes through and clears the manager. An object of
		/// any other type throws InvalidCastException.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as UIModule).manager = (UIManager)value;
		}
	}

	/// <summary>
	/// Gives read-only access to the Initialzied member of a HelpModuleV7.
	/// </summary>
	private class HelpModuleV7InitialziedSystemBoolean : ActionEngine.PsuedoReflector
	{
		public HelpModuleV7InitialziedSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The cast targets HelpModuleV7, so an instance of any other type makes this read
			// throw NullReferenceException.
			return (instance as HelpModuleV7).Initialzied;
		}

		/// <summary>
		/// The empty body drops writes without error, which makes the member read-only through this
		/// interface.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Gives read-only access to the HelpPopupActive member of a HelpModuleV7.
	/// </summary>
	private class HelpModuleV7HelpPopupActiveSystemBoolean : ActionEngine.PsuedoReflector
	{
		public HelpModuleV7HelpPopupActiveSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			return (instance as HelpModuleV7).HelpPopupActive;
		}

		/// <summary>
		/// Writes are ignored, so this accessor cannot change the popup state.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}
	/// <summary>
	/// Gives read-only access to the RenderDepth member of a UIModule.
	/// </summary>
	private class UIModuleRenderDepthSystemInt32 : ActionEngine.PsuedoReflector
	{
		public UIModuleRenderDepthSystemInt32(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The value is boxed as int, so a caller must unbox it with (int). Unboxing it as long
			// throws InvalidCastException.
			return (instance as UIModule).RenderDepth;
		}

		/// <summary>
		/// The depth cannot be assigned through this accessor because Set does nothing.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Gives read-only access to the TopMost flag of a UIModule.
	/// </summary>
	private class UIModuleTopMostSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UIModuleTopMostSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			return (instance as UIModule).TopMost;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Gives read-only access to the VisuallyBlocked flag of a UIModule.
	/// </summary>
	private class UIModuleVisuallyBlockedSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UIModuleVisuallyBlockedSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the flag boxed as bool for whichever UIModule is passed in.
			return (instance as UIModule).VisuallyBlocked;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Gives read-only access to the Visible flag of a UIModule.
	/// </summary>
	private class UIModuleVisibleSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UIModuleVisibleSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			return (instance as UIModule).Visible;
		}

		/// <summary>
		/// Writes are dropped, so visibility has to be changed some other way than through this
		/// accessor.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Exposes the Hidden flag of a module as a boxed bool.
	/// </summary>
	private class UIModuleHiddenSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UIModuleHiddenSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The read accepts any UIModule.
			return (instance as UIModule).Hidden;
		}

		public override void Set(object instance, int index, object value)
		{
			(instance as HelpModuleV7).Hidden = (bool)value;
		}
	}

	/// <summary>
	/// Gives read-only access to the ChildCount of a UIModule, boxed as int.
	/// </summary>
	private class UIModuleChildCountSystemInt32 : ActionEngine.PsuedoReflector
	{
		public UIModuleChildCountSystemInt32(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// A caller must unbox the count with (int), for example reading 3 as (int)result.
			return (instance as UIModule).ChildCount;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Exposes the TreeParent reference of a module.
	/// </summary>
	private class UIModuleTreeParentUIModule : ActionEngine.PsuedoReflector
	{
		public UIModuleTreeParentUIModule(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the parent module reference as it is, which may be null; no boxing takes
			// place.
			return (instance as UIModule).TreeParent;
		}

		public override void Set(object instance, int index, object value)
		{
			(instance as HelpModuleV7).TreeParent = (UIModule)value;
		}
	}

	/// <summary>
	/// Exposes the GameObjectParent member of a module as a GameObject reference.
	/// </summary>
	private class UIModuleGameObjectParentUnityEngineGameObject : ActionEngine.PsuedoReflector
	{
		public UIModuleGameObjectParentUnityEngineGameObject(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The read accepts any UIModule and returns the GameObject reference unchanged.
			return (instance as UIModule).GameObjectParent;
		}

		public override void Set(object instance, int index, object value)
		{
			(instance as HelpModuleV7).GameObjectParent = (UnityEngine.GameObject)value;
		}
	}

	/// <summary>
	/// Exposes the useGUILayout flag that Unity defines on MonoBehaviour.
	/// </summary>
	private class UnityEngineMonoBehaviouruseGUILayoutSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UnityEngineMonoBehaviouruseGUILayoutSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The cast targets MonoBehaviour, so the read works for any MonoBehaviour and not only
			// for UI modules.
			return (instance as UnityEngine.MonoBehaviour).useGUILayout;
		}

		public override void Set(object instance, int index, object value)
		{
			(instance as HelpModuleV7).useGUILayout = (bool)value;
		}
	}

	/// <summary>
	/// Exposes the enabled flag of a Unity Behaviour.
	/// </summary>
	private class UnityEngineBehaviourenabledSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UnityEngineBehaviourenabledSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Reading accepts any Behaviour, so disabled components can be queried through this
			// accessor as well.
			return (instance as UnityEngine.Behaviour).enabled;
		}

		public override void Set(object instance, int index, object value)
		{
			((UnityEngine.Behaviour)(instance as HelpModuleV7)).enabled = (bool)value;
		}
	}

	/// <summary>
	/// Gives read-only access to isActiveAndEnabled on any Unity Behaviour.
	/// </summary>
	private class UnityEngineBehaviourisActiveAndEnabledSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UnityEngineBehaviourisActiveAndEnabledSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			return (instance as UnityEngine.Behaviour).isActiveAndEnabled;
		}

		/// <summary>
		/// The empty body is needed because the member can only be read.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// The accessors from here through gameObject each read one Unity Component property from any
	/// Component instance. Each of their Set methods is empty, so they cannot be written through
	/// this interface.
	/// </summary>
	private class UnityEngineComponenttransformUnityEngineTransform : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponenttransformUnityEngineTransform(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the transform reference of the component, unboxed.
			return (instance as UnityEngine.Component).transform;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentrigidbodyUnityEngineRigidbody : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentrigidbodyUnityEngineRigidbody(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns whatever the component's rigidbody property yields, passed through without
			// conversion.
			return (instance as UnityEngine.Component).rigidbody;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentrigidbody2DUnityEngineRigidbody2D : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentrigidbody2DUnityEngineRigidbody2D(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The result passes through as the rigidbody2D reference, with no conversion.
			return (instance as UnityEngine.Component).rigidbody2D;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentcameraUnityEngineCamera : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentcameraUnityEngineCamera(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's camera property unchanged.
			return (instance as UnityEngine.Component).camera;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentlightUnityEngineLight : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentlightUnityEngineLight(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's light property unchanged.
			return (instance as UnityEngine.Component).light;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentanimationUnityEngineAnimation : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentanimationUnityEngineAnimation(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's animation property unchanged.
			return (instance as UnityEngine.Component).animation;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentconstantForceUnityEngineConstantForce : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentconstantForceUnityEngineConstantForce(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's constantForce property unchanged.
			return (instance as UnityEngine.Component).constantForce;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentrendererUnityEngineRenderer : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentrendererUnityEngineRenderer(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's renderer property unchanged.
			return (instance as UnityEngine.Component).renderer;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentaudioUnityEngineAudioSource : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentaudioUnityEngineAudioSource(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's audio property, typed as AudioSource, unchanged.
			return (instance as UnityEngine.Component).audio;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentguiTextUnityEngineGUIText : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentguiTextUnityEngineGUIText(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's guiText property unchanged.
			return (instance as UnityEngine.Component).guiText;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentnetworkViewUnityEngineNetworkView : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentnetworkViewUnityEngineNetworkView(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's networkView property unchanged.
			return (instance as UnityEngine.Component).networkView;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentguiElementUnityEngineGUIElement : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentguiElementUnityEngineGUIElement(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's guiElement property unchanged.
			return (instance as UnityEngine.Component).guiElement;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentguiTextureUnityEngineGUITexture : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentguiTextureUnityEngineGUITexture(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's guiTexture property unchanged.
			return (instance as UnityEngine.Component).guiTexture;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentcolliderUnityEngineCollider : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentcolliderUnityEngineCollider(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's collider property unchanged.
			return (instance as UnityEngine.Component).collider;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentcollider2DUnityEngineCollider2D : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentcollider2DUnityEngineCollider2D(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's collider2D property unchanged.
			return (instance as UnityEngine.Component).collider2D;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponenthingeJointUnityEngineHingeJoint : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponenthingeJointUnityEngineHingeJoint(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's hingeJoint property unchanged.
			return (instance as UnityEngine.Component).hingeJoint;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentparticleEmitterUnityEngineParticleEmitter : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentparticleEmitterUnityEngineParticleEmitter(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's particleEmitter property unchanged.
			return (instance as UnityEngine.Component).particleEmitter;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentparticleSystemUnityEngineParticleSystem : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentparticleSystemUnityEngineParticleSystem(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the component's particleSystem property unchanged.
			return (instance as UnityEngine.Component).particleSystem;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	private class UnityEngineComponentgameObjectUnityEngineGameObject : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentgameObjectUnityEngineGameObject(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the GameObject that owns the component. This is the last accessor in the
			// read-only Component group.
			return (instance as UnityEngine.Component).gameObject;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Exposes the active property of a Unity Component as a boxed bool.
	/// </summary>
	private class UnityEngineComponentactiveSystemBoolean : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponentactiveSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The read accepts any Component.
			return (instance as UnityEngine.Component).active;
		}

		public override void Set(object instance, int index, object value)
		{
			((UnityEngine.Component)(instance as HelpModuleV7)).active = (bool)value;
		}
	}

	/// <summary>
	/// Exposes the tag string of a Unity Component.
	/// </summary>
	private class UnityEngineComponenttagSystemString : ActionEngine.PsuedoReflector
	{
		public UnityEngineComponenttagSystemString(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Strings are reference types, so the tag is returned without boxing.
			return (instance as UnityEngine.Component).tag;
		}

		public override void Set(object instance, int index, object value)
		{
			((UnityEngine.Component)(instance as HelpModuleV7)).tag = (string)value;
		}
	}

	/// <summary>
	/// Exposes the name of any Unity Object.
	/// </summary>
	private class UnityEngineObjectnameSystemString : ActionEngine.PsuedoReflector
	{
		public UnityEngineObjectnameSystemString(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The cast targets UnityEngine.Object, so the read works for assets and components
			// alike.
			return (instance as UnityEngine.Object).name;
		}

		public override void Set(object instance, int index, object value)
		{
			((UnityEngine.Object)(instance as HelpModuleV7)).name = (string)value;
		}
	}

	/// <summary>
	/// Exposes the hideFlags of a Unity Object.
	/// </summary>
	private class UnityEngineObjecthideFlagsUnityEngineHideFlags : ActionEngine.PsuedoReflector
	{
		public UnityEngineObjecthideFlagsUnityEngineHideFlags(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// The enum is returned boxed as HideFlags.
			return (instance as UnityEngine.Object).hideFlags;
		}

		public override void Set(object instance, int index, object value)
		{
			(instance as HelpModuleV7).hideFlags = (UnityEngine.HideFlags)(int)value;
		}
	}

	/// <summary>
	/// Wraps the static PlayVideo method of the video helper so it can be invoked through Call. Get
	/// and Set do nothing for this accessor.
	/// </summary>
	private class GolemArcanaVideoHelperPlayVideoSystemString : ActionEngine.PsuedoReflector
	{
		public GolemArcanaVideoHelperPlayVideoSystemString(){}
		
		/// <summary>
		/// The instance is ignored because the target method is static.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{
			// Only inputs[0] is used, and it is converted with Convert.ToString, so a boxed 3 is
			// passed as "3". A null or empty inputs array throws before playback starts.
			GolemArcana.VideoHelper.PlayVideo(Convert.ToString(inputs[0]));
			// Playback produces no result for the caller, so null is returned even after a
			// successful call.
			return null;
		}

		public override object Get(object instance, int index)
		{
			// A method has no value to read, so Get returns null.
			return null;
		}

		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Exposes the static OPENING_VIDEO string of the video helper, so the instance argument is
	/// ignored both when reading and when writing.
	/// </summary>
	private class GolemArcanaVideoHelperOPENING_VIDEOSystemString : ActionEngine.PsuedoReflector
	{
		public GolemArcanaVideoHelperOPENING_VIDEOSystemString(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			return GolemArcana.VideoHelper.OPENING_VIDEO;
		}

		public override void Set(object instance, int index, object value)
		{
			// This is a reference cast, so null is stored as null and a boxed int throws
			// InvalidCastException. Because the member is static, the new value is seen by every
			// later reader.
			GolemArcana.VideoHelper.OPENING_VIDEO = (string)value;
		}
	}

	/// <summary>
	/// Exposes the static FirstRun flag of the video helper, so the instance argument plays no
	/// part.
	/// </summary>
	private class GolemArcanaVideoHelperFirstRunSystemBoolean : ActionEngine.PsuedoReflector
	{
		public GolemArcanaVideoHelperFirstRunSystemBoolean(){}
		
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}

		public override object Get(object instance, int index)
		{
			// Returns the static flag boxed as bool, whatever instance is passed in, including
			// null.
			return GolemArcana.VideoHelper.FirstRun;
		}

		public override void Set(object instance, int index, object value)
		{
			// The value must be a boxed bool, so null or a boxed 0 throws. The change is global
			// because the member is static.
			GolemArcana.VideoHelper.FirstRun = (bool)value;
		}
	}

}
