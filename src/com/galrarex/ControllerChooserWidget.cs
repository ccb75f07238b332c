/*
 * Lets the user pick which controller type drives the character and shows the UI widget tied to
 * that choice. Start drops "KeyboardControllerA" entries, adds an option for each remaining name
 * that resolves to a type, and loads array entry 0 at once. Later picks call ChangeController,
 * which hides the previous widget, shows the new one, records the type and loads it onto the
 * character. CharacterChooserWidget reads currentController to carry the choice onto a newly
 * selected character.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.galrarex
{
	[System.Serializable]
	public class ControllerOption
	{
	    public string controllerName;
	    /// <summary>
	    /// Optional: choosing an option without a widget hides the previous widget and shows none.
	    /// </summary>
	    public GameObject UIWidget;
	}

	/// <summary>
	/// Builds the controller dropdown from names that must match a type in the com.galrarex
	/// namespace; options whose type is not found are skipped.
	/// </summary>
	public class ControllerChooserWidget : MonoBehaviour
	{
	    public Character character;
	    public ControllerOption[] controllers;
	    Dropdown dropdown;
	    GameObject controllerUI;

	    System.Type _currentController;
	    public System.Type currentController{
	        get{ return _currentController;}
	        set{_currentController = value;}
	    }


	    void Start()
	    {
	        if(character == null){
	            character = Character.FindCurrentCharacter();
	        }
	        dropdown = GetComponent<Dropdown>();
	        dropdown.options.Clear();
	        List<ControllerOption> ops = new List<ControllerOption>();
	        for (int i = 0; i < controllers.Length; i++)
	        {
	            if (controllers[i].controllerName == "KeyboardControllerA") continue;
	            ops.Add(controllers[i]);
	        }
	        // The inspector array is replaced by the filtered one, so the indexes given to
	        // ChangeController refer to the filtered order.
	        controllers = ops.ToArray();
	        for (int i = 0; i < controllers.Length; i++)
	        {
	            // Type.GetType with a namespace-qualified name and no assembly name searches only
	            // the calling assembly and mscorlib.
	            var t = System.Type.GetType("com.galrarex." + controllers[i].controllerName);
	            if (t != null)
	            {
	                var opt = new Dropdown.OptionData(controllers[i].controllerName);
	                dropdown.options.Add(opt);
	                // Only array entry 0 is loaded at start; if its name does not resolve, no
	                // controller loads until the user picks one.
	                if (i == 0)
	                {
	                    dropdown.captionText.text = controllers[i].controllerName;
	                    ChangeController(character, i, t);
	                }
	                int optionIndex = dropdown.options.Count - 1;
	                int cachedIndex = i;
	                // One listener per option, each reacting only to its own dropdown index and
	                // loading its own array entry, since skipped names shift the dropdown indexes.
	                dropdown.onValueChanged.AddListener(index =>
	                    {
	                        if (index == optionIndex)
	                        {
	                            ChangeController(character, cachedIndex, t);
	                        }
	                    });
	            }
	        }
	    }

	    public void ChangeController(Character character, int index, System.Type t)
	    {
	        Debug.Log("clicked chooser [" + index + "] " + controllers[index].controllerName);
	        if (this.controllerUI != null)
	        {
	            this.controllerUI.SetActive(false);
	        }
	        if (controllers[index].UIWidget != null)
	        {
	            this.controllerUI = controllers[index].UIWidget;
	            this.controllerUI.SetActive(true);
	        }

	        this.currentController = t;
	        character.LoadController(t);
	    }
	}
}
