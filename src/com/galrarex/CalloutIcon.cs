/*
 * Shows one callout: the input gesture and the move category it asks for. Setting Callout loads
 * both icons from resources by name and puts the control icon in its pending colour. Current marks
 * the icon as the active one with the on colour and highlight sprite. Setting Achieved to true
 * switches to the done colour and sprite and stops the fade effect on the highlight. Awake hides
 * the highlight until one of these is called.
 */
using UnityEngine;
using UnityEngine.UI;
using com.galrarex.fx;

namespace com.galrarex
{
    public class CalloutIcon : MonoBehaviour
    {
        public Image baseImage;
        public Image categoryIcon;
        public Image controlIcon;
        public Image highlight;
        public Sprite OnSprite, DoneSprite;
        public Color PendingControlColor;
        public Color OnControlColor;
        public Color DoneControlColor;
        public Color CategoryColor;

        private Callout callout;
        public Callout Callout { 
            get
            {
                return callout; 
            }
            set
            {
                callout = value;
				// SetCategoryIcon runs second and sets the control icon to its pending colour.
				SetControIcon(value.control, value.category);
                SetCategoryIcon(value.category);
            }
        }
        public ControlType Control {
            get { return callout.control; }
        }
        public MoveCategory Category
        {
            get { return callout.category; }
        }
        public Sequence Seq {
            get { return callout.seq; }
        }

        private bool achieved = false;

        public bool Achieved {
            get {
                return achieved;
            }
            set {
                // Setting false only stores the flag; colours and highlight keep their state.
                if (value == true) {
                    controlIcon.color = DoneControlColor;
                    if(highlight)
                    {
                        highlight.sprite = DoneSprite;
                        highlight.gameObject.SetActive (true);
                        // The highlight object is expected to carry an FxFadeInOutCanvasGroup; stopping
                        // it keeps the done highlight visible.
                        var target = highlight.gameObject.GetComponent<FxFadeInOutCanvasGroup> ();
                        target.Stop ();
                    }
                }
                achieved = value;
            }
        }

		void Awake()
		{
			if(highlight)
                highlight.gameObject.SetActive(false);
		}

        public void Reset()
        {
        }

        public void Current()
        {
            controlIcon.color = OnControlColor;
            if(highlight)
            {
                highlight.sprite = OnSprite;
                highlight.gameObject.SetActive (true);
            }
        }

        public void Highlight()
        {
        }
        
        public void SetControIcon (ControlType control, MoveCategory cat)
        {
            // The default path is the enum name in lower case, so a control named TAP would load
            // "Icons/Gesture_tap".
            string path = "Icons/Gesture_"+control.ToString().ToLower();
            // All eight directional controls share one arrow sprite, double for FREEZE moves and
            // single otherwise, rotated to point its way.
            if(control == ControlType.LEFT || control == ControlType.RIGHT || control == ControlType.UP || control == ControlType.DOWN
                || control == ControlType.LEFT2 || control == ControlType.RIGHT2 || control == ControlType.UP2 || control == ControlType.DOWN2)
            {
				if(cat == MoveCategory.FREEZE)
				{
					path = "Icons/Gesture_double";
				}else
				{
					path = "Icons/Gesture_single";
				}

				// LEFT turns the arrow 180 degrees, UP 90 and DOWN -90; RIGHT and RIGHT2 have no
				// case and leave the rotation as it is.
				switch(control)
				{
					case ControlType.LEFT:
					case ControlType.LEFT2:
                        controlIcon.transform.localEulerAngles = new Vector3 (0, 0, 180f);
						break;
					case ControlType.UP:
					case ControlType.UP2:
                        controlIcon.transform.localEulerAngles = new Vector3 (0, 0, 90f);
						break;
					case ControlType.DOWN:
					case ControlType.DOWN2:
                        controlIcon.transform.localEulerAngles = new Vector3 (0, 0, -90f);
						break;
				}
            }

            // If the sprite is missing, the control icon keeps its previous sprite and active
            // state, and only a log entry is written.
            Sprite img = (Sprite) ResourcesUtil.LoadArt(path, typeof(Sprite));
            if (img != null)
            {
                controlIcon.gameObject.SetActive(true);
                controlIcon.sprite = img;
            }
            else 
                Debug.Log("Sprite not found");
        }

		public void SetCategoryIcon(MoveCategory category)
		{
			// A category named FIRE, for example, loads "Icons/Category_fire".
			string path = "Icons/Category_"+category.ToString().ToLower();
            Sprite img = (Sprite) ResourcesUtil.LoadArt(path, typeof(Sprite));
			if (img != null)
			{
                categoryIcon.gameObject.SetActive(true);
                categoryIcon.sprite = img;
			}
			else 
				Debug.Log("Sprite not found");

            // Every new callout starts from the pending colour, whether or not its category sprite
            // was found.
            controlIcon.color = PendingControlColor;
		}

        void SetAccepted(Image img)
        {
            // Keeps the image's colour but sets its alpha to 0.5.
            img.color = new Color (img.color.r, img.color.g, img.color.b, 0.5f);
        }
    }
}
