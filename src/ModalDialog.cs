/*
 * Tracks one current ModalDialog in a static field: starting another closes the previous one, and
 * destroying the current one clears the field.
 */
using UnityEngine;

public class ModalDialog : BaseDialog {
    private static ModalDialog currentModal = null;

	protected override void Start() 
    {
        if (currentModal != null)
        {
            currentModal.Close();
        }
        currentModal = this;

		base.Start();
	}

	protected override void OnDestroy()
	{
        if (currentModal == this)
        {
            currentModal = null;
        }
		base.OnDestroy();
	}
}
