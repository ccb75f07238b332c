/*
 * Wraps a UI button so a click raises OnPress with the assigned sequence, listening only while
 * enabled. OnPress starts with an empty handler, so raising it with no subscribers does not throw.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex;

public class MoveButton : MonoBehaviour{

    public Button button;
    public Text nameField;
    public Sequence sequence;

    public event System.Action<Sequence> OnPress = (Sequence s) => {};

    private void OnEnable(){
        this.button.onClick.AddListener(OnClick);
    }

    private void OnDisable(){
        this.button.onClick.RemoveListener(OnClick);
    }

    private void OnClick(){
        this.OnPress(this.sequence);
    }
}
