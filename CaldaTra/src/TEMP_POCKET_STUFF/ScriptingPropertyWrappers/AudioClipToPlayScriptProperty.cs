using ProtoBuf;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.ScriptingPropertyWrappers
{
	/// <summary>
	/// Script setting for an audio clip; volume, loop and IsSet go through protobuf, while the clip
	/// reference travels as a separate atom.
	/// </summary>
	[ProtoContract]
	public class AudioClipToPlayScriptProperty : ISerializableAtom
	{
		SafeLoadAssetReference<IAudioClip> clipToPlay;

		public SafeLoadAssetReference<IAudioClip> ClipToPlay
		{
			get
			{
				return clipToPlay;
			}
			set
			{
				// Assigning the clip keeps IsSet in step: non-null sets it true, null sets it
				// false.
				clipToPlay = value;
				if (clipToPlay != null)
				{
					IsSet = true;
				}
				else
				{
					IsSet = false;
				}
			}
		}

		[ProtoMember(1)]
		public float Volume
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public bool Loop
		{
			get;
			set;
		}

		/// <summary>
		/// Initialized to false by default, if set to true, this means that this audio play script property has been defined,
		/// so the script itself can play it.  Otherwise, the script will not be able to play a clip with this property.
		/// </summary>
		[ProtoMember(3)]
		public bool IsSet
		{
			get;
			set;
		}

		ISystemProvider systemProvider = null;

		/// <summary>
		/// Parameterless constructor used for deserialization; it leaves systemProvider null and
		/// IsSet false until data is applied.
		/// </summary>
		public AudioClipToPlayScriptProperty()
		{
		}

		/// <summary>
		/// Defaults to no clip, volume 0.5 and no looping.
		/// </summary>
		public AudioClipToPlayScriptProperty(ISystemProvider systemProvider) : this(null, 0.5f, false, systemProvider)
		{
		}

		public AudioClipToPlayScriptProperty(SafeLoadAssetReference<IAudioClip> clipToPlay, float volume, bool loop, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			ClipToPlay = clipToPlay;
			Volume = volume;
			Loop = loop;
		}

		/// <summary>
		/// IsSet must already be deserialized here, since it decides whether the clip atom right
		/// after this node is read and counted as a child.
		/// </summary>
		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			if (IsSet)
			{
				clipToPlay = (SafeLoadAssetReference<IAudioClip>)thisNode.ValueAtOffset(currentIndex + 1);
				totalChildren = 1;
			}
			else
			{
				totalChildren = 0;
			}
		}

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			// Must mirror ReconstructFromAtoms: one atom when IsSet, none otherwise, or later
			// atoms shift out of place.
			if (IsSet)
			{
				traceResult.Add(ClipToPlay);
			}
		}
	}
}
