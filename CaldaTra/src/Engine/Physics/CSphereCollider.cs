/*
 * Exposes sphere collision settings as a component whose data lives in one engine property, so it
 * can be stored and edited like other component properties. InitializeProperties creates that
 * property and gives it a fresh ColliderDataSphere. IsStatic, IsTrigger, Restitution and Friction
 * read and write fields of that object. Replacing the whole object through SphereColliderData
 * raises OnColliderModified. FireEntityCollisionEvent passes reported hits on to
 * EntityCollisionEvent subscribers.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using Color = Microsoft.Xna.Framework.Color;

namespace CaldaTra.Engine.Physics
{
	public class CSphereCollider : ComponentBase, IComponentCollider
	{
		public const string PropertyNameSphereColliderData = "CSphereCollider_SphereColliderData";

		private PropertyMetadata<ColliderDataSphere> SphereColliderDataMetadata;
		private Property<ColliderDataSphere> SphereColliderDataProperty;
		public ColliderDataSphere SphereColliderData
		{
			get => SphereColliderDataProperty.Value;
			set => SphereColliderDataProperty.Value = value;
		}

		/// <summary>
		/// These setters change a field of the existing data object in place rather than assigning
		/// a new object through SphereColliderDataProperty.Value.
		/// </summary>
		public bool IsStatic
		{
			get => SphereColliderData.IsStatic;
			set => SphereColliderData.IsStatic = value;
		}
		public bool IsTrigger
		{
			get => SphereColliderData.IsTrigger;
			set => SphereColliderData.IsTrigger = value;
		}

		public IColliderData ColliderData => SphereColliderData;

		public EntityBase ParentEntity => EntityHandle.Ref;

		public float Restitution
		{
			get => SphereColliderData.Restitution;
			set => SphereColliderData.Restitution = value;
		}

		public float Friction
		{
			get => SphereColliderData.Friction;
			set => SphereColliderData.Friction = value;
		}

		public event EventHandler<EntityCollisionEventArgs> EntityCollisionEvent;
		public event EventHandler OnColliderModified;

		public CSphereCollider(ISystemProvider systemProvider) : base(systemProvider)
		{
		}

		/// <summary>
		/// The radius is written into the object held by SphereColliderDataProperty, so that
		/// property and its value must already be set up when this line runs.
		/// </summary>
		public CSphereCollider(float radius, ISystemProvider systemProvider) : base(systemProvider)
		{
			SphereColliderData.Radius = radius;
		}

		public override void InitializeProperties()
		{
			base.InitializeProperties();
			SphereColliderDataMetadata = CreateProperty<ColliderDataSphere>(
				PropertyNameSphereColliderData, 
				"category", 
				"description", 
				true, 
				null);
			SphereColliderDataProperty = GetProperty(SphereColliderDataMetadata, false);
			// The change handler is attached only after this assignment, so creating the initial
			// data object does not raise OnColliderModified.
			SphereColliderData = new ColliderDataSphere();
			SphereColliderDataProperty.PropertyChanged += SphereColliderDataProperty_PropertyChanged;
		}

		private void SphereColliderDataProperty_PropertyChanged(object sender, Engine.Properties.PropertyChangedEventArgs<ColliderDataSphere> e)
		{
			// Subscribers get no event args here, only the sender.
			OnColliderModified?.Invoke(this, null);
		}

		public void FireEntityCollisionEvent(EntityCollisionEventArgs args)
		{
			EventHandler<EntityCollisionEventArgs> handler = EntityCollisionEvent;
			handler?.Invoke(this, args);
		}
	}
}
