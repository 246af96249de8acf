/*
 * Builds a tree of debug menu entries and draws one level of it per GUI pass. Callers register
 * entries with AddMenuOption under slash-separated section paths such as "Audio/Music", and any
 * missing sections on that path are created. GuiUpdate then draws the current section's children
 * as buttons. Pressing a section's button moves into it, and Back returns to the parent. root and
 * currentSection are the shared state, and Reset and RemoveAllMenuOptions replace the whole tree.
 */
namespace AudioTestSpace
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static partial class DebugMenu
    {

        #region Public Classes
        /// <summary>
        /// A node is either a section, marked by a non-null sectionName, or an entry. An entry's
        /// option delegate both supplies its button text and receives the pressed state.
        /// </summary>
        public class DebugMenuOption
        {
            DebugMenuOption _parent;
            List<DebugMenuOption> children;
            public OnMenuOption option;
            /// <summary>
            /// Holds the button result from the previous GuiUpdate pass; it is handed to option
            /// before being overwritten.
            /// </summary>
            public bool state = false;
            public string sectionName;

            public DebugMenuOption(DebugMenuOption parent, OnMenuOption o)
            {
                _parent = parent;
                option = o;
                state = false;
            }

            public DebugMenuOption(string sectionName)
            {
                this.sectionName = sectionName;
            }


            /// <summary>
            /// List.Remove goes through the overridden Equals, so this removes the first child
            /// matching by section name or button text, not necessarily this exact instance.
            /// </summary>
            public void Remove(DebugMenuOption option)
            {
                if (children != null && option != null)
                {
                    children.Remove(option);
                }
            }

            public DebugMenuOption parent
            {
                get { return _parent; }
            }

            public void AddChild(DebugMenuOption child)
            {
                if (children == null)
                {
                    children = new List<DebugMenuOption>();
                }
                // Duplicates are judged by Equals, so a second section with the same name, or an
                // entry whose button text matches an existing one, is silently dropped.
                if (Contains(child) == false) // O(childCount)
                {
                    children.Add(child);
                }
            }

            public int childCount
            {
                get { return children == null ? 0 : children.Count; }
            }

            public DebugMenuOption GetChild(int idx)
            {
                // Returns null when there are no children or idx is at or past the count.
                if (children != null && children.Count > idx)
                {
                    return children[idx];
                }

                return null;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                DebugMenuOption opt = obj as DebugMenuOption;
                if (opt == null)
                {
                    return false;
                }

                // Sections compare equal by name alone.
                if (sectionName != null && sectionName == opt.sectionName)
                {
                    return true;
                }

                if ((opt.option == null && option != null) || option == null)
                {
                    return false;
                }

                // Entries compare by the text each delegate writes when called with pressed false,
                // so comparing two entries runs both delegates.
                string name0, name1;
                opt.option(out name0, false);
                option(out name1, false);
                return name0 == name1;
            }

            public bool Contains(DebugMenuOption option)
            {
                if (children == null)
                {
                    return false;
                }

                return children.Contains(option);
            }

            public override int GetHashCode()
            {
                return option.GetHashCode();
            }

            public DebugMenuOption FindOrCreateSection(string name)
            {
                if (name == null || name.Length == 0)
                {
                    return null;
                }

                // For example, "Audio/Music" splits into Audio and Music. The Audio child is found
                // or added here, and the call then recurses on it with "Music".
                string[] splits = name.Split('/');

                if (children != null)
                {
                    foreach (DebugMenuOption o in children)
                    {
                        if (o.sectionName == splits[0])
                        {
                            if (splits.Length == 1) // We found it!
                            {
                                return o;
                            }
                            else
                            {
                                return o.FindOrCreateSection(name.Substring(name.IndexOf('/') + 1));
                            }
                        }
                    }
                }

                // Can't find the section, create a new one
                DebugMenuOption section = new DebugMenuOption(this, null);
                // New sections get this node as their parent, which FullSectionName and the Back
                // button rely on.
                section.sectionName = splits[0];
                AddChild(section);

                if (splits.Length == 1)
                {
                    return section;
                }
                else
                {
                    return section.FindOrCreateSection(name.Substring(name.IndexOf('/') + 1));
                }

            }

            /// <summary>
            /// Walks the parents up to the root, naming any unnamed node Main. A Music section
            /// under Audio under root gives "Main/Audio/Music", and root alone gives "Main".
            /// </summary>
            public string FullSectionName()
            {
                string name = sectionName;
                if (name == null || name.Length == 0)
                {
                    name = "Main";
                }
                DebugMenuOption par = parent;
                while (par != null)
                {
                    string parName = par.sectionName;
                    if (parName == null || parName.Length == 0)
                    {
                        parName = "Main";
                    }
                    name = parName + "/" + name;
                    par = par.parent;
                }

                return name;
            }


        }

        public delegate void OnMenuOption(out string buttonText, bool pressed);
        #endregion


        #region Public Vars
        /// <summary>
        /// The unnamed root has no parent, which GuiUpdate uses to hide Back at the top level.
        /// </summary>
        public static DebugMenuOption root = new DebugMenuOption(null, null);
        public static DebugMenuOption currentSection = root;
        #endregion

        static int startY = 30;

        #region Public Functions


        public static void Reset()
        {
            root = new DebugMenuOption(null, null);
            currentSection = root;
        }

        public static void AddMenuOption(OnMenuOption o, string section = null)
        {
            DebugMenuOption parent = null ;
            if (section == null)
            {
                parent = root;
            }
            else
            {
                parent = root.FindOrCreateSection(section);
            }

            DebugMenuOption opt = new DebugMenuOption(parent, o);
            parent.AddChild(opt);

        }

        public static void RemoveAllMenuOptions()
        {
            root = new DebugMenuOption(null, null);
            currentSection = root;
        }

        public static void GuiUpdate()
        {
            Vector2 BUTTON_SIZE = new Vector2(200,60);
            Vector2 curPos = new Vector2(0,startY);
            Vector2 headerPos = new Vector2(0,0);

            // The header always sits at the top-left. curPos starts startY lower and is passed by
            // ref to each DrawButton call, so the buttons share one running position.
            DrawLabel( currentSection.FullSectionName(), ref headerPos, BUTTON_SIZE );
             
			for (int i = 0; i < currentSection.childCount; i++)
			{
                
				DebugMenuOption opt = currentSection.GetChild(i);
                // A non-null sectionName marks a section, which is drawn as a navigation button.
                if (opt.sectionName != null)
                {
                    if (DrawButton(opt.sectionName, ref curPos, BUTTON_SIZE))
                    {
                        currentSection = opt;
                        if (currentSection.parent == null)
                        {
                            Debug.LogError("Parent is null!");
                        }
                    }
                }
                else
                {
                    string str;
                    // The delegate is asked for its text with the previous pass's pressed state
                    // before the new result is stored, so it sees a press one pass later.
                    opt.option(out str, opt.state);
                    opt.state = DrawButton(str, ref curPos, BUTTON_SIZE);
                }
			}

            // Back is offered everywhere except at root, the only parentless node the menu can
            // show.
            if (currentSection.parent != null)
            {
                if (DrawButton("Back", ref curPos, BUTTON_SIZE))
                {
                    currentSection = currentSection.parent;
                }
                
            }
		}



        public static void RemoveSection(string sectionPath)
        {
            // A path that does not exist is created by this lookup and then removed again. An
            // empty or null path gives null, and nothing happens.
            DebugMenuOption opt = root.FindOrCreateSection(sectionPath);
            if (opt != null)
            {
                opt.parent.Remove(opt);
            }
        }



        #endregion
    }

}
