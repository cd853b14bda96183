/*
 * Holds tutorial view models that raise a change notification on each property write, so bound
 * widgets can refresh. FamilyModel carries a last name, a member count and a list of PersonModel
 * entries. PersonModel carries a first name and an age, plus click handlers. One of those handlers
 * builds a PersonStandaloneModel from the person's data and opens a new screen showing it. The
 * only state passed between the models is the ISystemProvider that PersonModel hands to the
 * standalone model; PersonModel uses it to reach the active scene's screen manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;

namespace PocketGameDeveloper.src.UI.Screens.TUTRIAL.Models
{
    public class FamilyModel : BasePropertyChangeNotifier
    {
        private string lastName;

        public string LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                this.lastName = value;
                this.NotifyPropertyChange(nameof(this.LastName));
            }
        }

        /// <summary>
        /// Stored apart from FamilyMembers: replacing or editing the list does not change this
        /// value, only the constructor and this setter do.
        /// </summary>
        private int memberCount;

        public int MemberCount
        {
            get
            {
                return this.memberCount;
            }
            set
            {
                this.memberCount = value;
                this.NotifyPropertyChange(nameof(this.MemberCount));
            }
        }

        private List<PersonModel> familyMembers;
        
        public List<PersonModel> FamilyMembers
        {
            get
            {
                return this.familyMembers;
            }
            set
            {
                this.familyMembers = value;
                this.NotifyPropertyChange(nameof(this.FamilyMembers));
            }
        }

        /// <summary>
        /// Writes the fields directly, so no change notifications fire during construction. Count
        /// is read at once, so a null list throws here. Example: a list of three people gives
        /// MemberCount 3.
        /// </summary>
        public FamilyModel(string lastName, List<PersonModel> familyMembers)
        {
            this.lastName = lastName;
            this.familyMembers = familyMembers;
            this.memberCount = familyMembers.Count;
        }

        /// <summary>
        /// Matches the click-handler signature so a button's ButtonClicked event can be bound to it
        /// by name. Each setter raises its own notification, so listeners see LastName change
        /// before MemberCount.
        /// </summary>
        public void ChangeNameToRandom(object sender, ScreenLocationClickedArgs args)
        {
            LastName = "This is the new last name";
            MemberCount = 1;
        }

    }

    public class PersonModel : BasePropertyChangeNotifier
    {
        private string firstName;

        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
                this.NotifyPropertyChange(nameof(this.FirstName));
            }
        }

        private int age;

        public int Age
        {
            get
            {
                return this.age;
            }
            set
            {
                this.age = value;
                this.NotifyPropertyChange(nameof(this.Age));
            }
        }

        private ISystemProvider systemProvider;


        public PersonModel(string firstName, int age, ISystemProvider systemProvider)
        {
            this.firstName = firstName;
            this.age = age;
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Random.Next() with no bounds returns a non-negative int below int.MaxValue, and the Age
        /// setter raises a notification for the new value.
        /// </summary>
        public void ChangePersonAgeToRandom(object sender, ScreenLocationClickedArgs args)
        {
            Random rand = new Random();
            this.Age = rand.Next();
        }
        public void GoToScreenForThisPerson(object sender, ScreenLocationClickedArgs args)
        {
            // Walks from the system provider to the engine's active scene and finds its CUIManager
            // component. The handle's BaseRef is then cast to CUIManager to reach its
            // ScreenManager.
            var uiManagerHandle = this.systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref.FindComponentOfBaseType<CUIManager>();
            ScreenManager screenManager = ((CUIManager)uiManagerHandle.BaseRef).ScreenManager.Ref;

            // create new model for standalone screen using this person's info
            PersonStandaloneModel newPersonModel = new PersonStandaloneModel(this.FirstName, this.Age, "IDONTKNOWYET", this.systemProvider);

            // Create the screen
            Screens.PersonStandaloneScreen personScreen = new Screens.PersonStandaloneScreen(this.systemProvider);

            // assign datacontext
            personScreen.DataContext = newPersonModel;

            // Navigate to the screen
            ObjectHandle<UIScreen> screenHandle = screenManager.ActivateNewScreen();
            // A fresh screen is activated and the person view is attached to it before the
            // transition starts, so the screen already holds its content when the transition
            // begins.
            screenHandle.Ref.AddChild(personScreen);
            screenManager.TransitionTo(screenHandle, null, null);
        }

        /// <summary>
        /// Example: FirstName "Alex" and Age 30 give "FN: Alex AGE: 30".
        /// </summary>
        public override string ToString()
        {
            return "FN: " + this.FirstName + " AGE: " + this.Age;
        }
    }

    /// <summary>
    /// One person's data plus a family name, used as the DataContext of the standalone person
    /// screen. The constructor writes fields directly, so no notifications fire until a setter is
    /// used.
    /// </summary>
    public class PersonStandaloneModel : BasePropertyChangeNotifier
    {
        private string firstName;


        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
                this.NotifyPropertyChange(nameof(this.FirstName));
            }
        }

        private string familyName;


        public string FamilyName
        {
            get
            {
                return this.familyName;
            }
            set
            {
                this.familyName = value;
                this.NotifyPropertyChange(nameof(this.FamilyName));
            }
        }


        private int age;


        public int Age
        {
            get
            {
                return this.age;
            }
            set
            {
                this.age = value;
                this.NotifyPropertyChange(nameof(this.Age));
            }
        }

        private ISystemProvider systemProvider;


        public PersonStandaloneModel(string firstName, int age, string familyName, ISystemProvider systemProvider)
        {
            this.firstName = firstName;
            this.age = age;
            this.familyName = familyName;
            this.systemProvider = systemProvider;
        }
    }
}
