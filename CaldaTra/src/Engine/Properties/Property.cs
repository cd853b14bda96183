using System;

namespace CaldaTra.Engine.Properties
{
    public abstract class Property
    {

        /// <summary>
        /// The order Local, Template, Default is the order Value checks sources.
        /// </summary>
        public enum ValueSource
        {
            Default,
            Template,
            Local
        }

        public event EventHandler<PropertyChangedEventArgs> BasePropertyChanged;

        protected void FireBasePropertyChanged(PropertyChangedEventArgs args)
        {
            if (BasePropertyChanged != null)
            {
                BasePropertyChanged(this, args);
            }
        }

        protected bool HasBasePropertyChangedListener {
            get {
                return BasePropertyChanged != null;
            }
        }

        public abstract object BaseValue {
            get;
            set;
        }

        public abstract Type ValueType {
            get;
        }

        public abstract ValueSource ValueSourceType {
            get;
        }


        public PropertyMetadata BaseMetadata { get; private set; }
        public Referencing.BaseObject Owner { get; private set; }

        /// <summary>
        /// Owner and metadata are fixed for the life of the property.
        /// </summary>
        public Property (Referencing.BaseObject owner, PropertyMetadata baseMetadata) {
            Owner = owner;
            BaseMetadata = baseMetadata;
        }

        /// <summary>
        /// This is called initially and whenever the object is removed or replaced from the tree.
        /// </summary>
        /// <param name="oldTemplate">The previous template. Can be null.</param>
        /// <param name="newTemplate">The new template. Can be null.</param>
        /// <param name="inheritedParentName">The name of the inheritance property this was assigned to as a child.</param>
        public abstract void TemplateChanged(Referencing.BaseObject oldTemplate, Referencing.BaseObject newTemplate, string inheritedParentName);

        /// <summary>
        /// Called so a property can detach from any template it subscribed to.
        /// </summary>
        public abstract void HandleDisposed();
    }
}
