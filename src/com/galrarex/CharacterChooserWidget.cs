/*
 * Fills a dropdown with every CharacterId name and selects the current character's id. Choosing an
 * entry sets that character's id, calls OnIdChanged, and reloads the controller type chosen in the
 * sibling controller chooser.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace com.galrarex
{
    public class CharacterChooserWidget : MonoBehaviour
    {
        Dropdown dropdown;
        ControllerChooserWidget controlChooser;
        void Awake()
        {
            this.dropdown = GetComponent<Dropdown>();
            this.dropdown.ClearOptions();
            // The controller chooser is searched among the children of this object's parent, so it
            // must sit beside this dropdown.
            this.controlChooser = this.transform.parent.gameObject.GetComponentInChildren<ControllerChooserWidget>();
        }

        void Start()
        {
            System.Array values = System.Enum.GetValues(typeof(CharacterId));
            foreach (CharacterId value in values)
            {
                var optionData = new Dropdown.OptionData(value.ToString());
                dropdown.options.Add(optionData);
            }

            // The option index is taken as the id's integer value, which matches the list order
            // only when CharacterId values run 0, 1, 2… in the order GetValues returns them.
            this.dropdown.value = (int)Character.FindCurrentCharacter().id;
        }

        public void OnCharacterSelect(int id)
        {
            Character c = Character.FindCurrentCharacter();
            c.id = (CharacterId)id;
            c.OnIdChanged();

            // load the active controller onto the new character
            if(this.controlChooser != null && this.controlChooser.currentController != null){
                c.LoadController(this.controlChooser.currentController);
            }
        }
    }
}
