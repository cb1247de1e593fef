/*
 * Drives one inventory cell whose first child is the item image. SetLibraryItem shows a dimmed
 * silhouette; SetPlayerDatum fills the cell with the icon for the player's state, makes it
 * tappable and highlights it if unseen. Tapping an idle filled slot asks RoomManager to show the
 * room named after the item, and room events select that slot and stop its taps until the next
 * transition. GrabItem lifts the image onto the drawer canvas; ReleaseItem uses it on an IUsable
 * under its center or slides it back, and both paths end in Reset, which puts the image back into
 * the slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TouchScript.Gestures;

namespace SELVARIA.UI
{
    public class InventorySlot : MonoBehaviour
    {
        public Sprite defaultSilhouette;
        private string itemName;
        private Sprite itemSprite;
        private Sprite itemSilhouette;
        /// <summary>
        /// Busy only while BounceAnim runs; taps and new bounces are ignored until it is Idle
        /// again.
        /// </summary>
        private IconState state;
        /// <summary>
        /// Set true only by SetPlayerDatum; blank or silhouette slots ignore room events.
        /// </summary>
        private bool isFilled;
        private bool _isDraggable;
        private Image slotImage;
        private Transform itemObject;
        private Image itemImage;
        private RectTransform itemRectTransform;
        private RectTransform rectTransform;
        /// <summary>
        /// Captured in Awake and restored by Reset; the bounce and scale animations start from it.
        /// </summary>
        private Vector3 initialItemScale;
        private TapGesture tapGesture;

        /// <summary>
        /// Despite the name this governs tap handling: the setter always unsubscribes first and
        /// subscribes again only when true and the slot is active, so repeated sets never add
        /// tapHandler twice.
        /// </summary>
        public bool isDraggable
        {
            get
            {
                return _isDraggable;
            }
            set
            {
                                DisableTouches();
                _isDraggable = value;
                if(value && isActiveAndEnabled) {
                    EnableTouches();
                }
            }
        }

        public Vector3 itemPosition
        {
            get
            {
                return itemRectTransform.position;
            }
            set
            {
                itemRectTransform.position = value;
            }
        }

        private void Awake()
        {
            state = IconState.Idle;
            slotImage = GetComponent<Image>();
            // The item image must be child 0; Reset keeps it there with SetAsFirstSibling.
            itemObject = transform.GetChild(0);
            itemRectTransform = itemObject.gameObject.GetComponent<RectTransform>();
            itemImage = itemObject.gameObject.GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();
            initialItemScale = itemRectTransform.localScale;
            setBlank();
        }

        private void OnEnable()
        {
            if(isDraggable) {
                EnableTouches();
             }

             GameManager.onRoomChanged += GameManager_OnRoomChanged;
             GameManager.onRoomTransition += GameManager_OnRoomTransition;
        }

        private void OnDisable()
        {
            if(isDraggable) {
                DisableTouches();
            }

            GameManager.onRoomChanged -= GameManager_OnRoomChanged;
            GameManager.onRoomTransition -= GameManager_OnRoomTransition;
        }

        /// <summary>
        /// A room transition dims every filled slot and makes it tappable again, undoing what
        /// OnRoomChanged did for the previous room.
        /// </summary>
        void GameManager_OnRoomTransition(string itemName)
        {
            if(!isFilled)
                return;

            Deselect();

            if(!isDraggable) {
                isDraggable = true;
            }
        }

        void GameManager_OnRoomChanged(string roomName)
        {
            if(!isFilled || string.IsNullOrEmpty(itemName)) {
                return;
            }

            // The slot whose item names the room just entered is shown selected and stops taking
            // taps, so its own room is not reopened.
            if(roomName == itemName && isDraggable) {
                Logger.LogUI("[InventorySlot] Room is the same as item. Disabling draggable for {0}", itemName);
                Select();
                isDraggable = false;
            }
        }

        private void Select()
        {
            // MissingReferenceException is swallowed so a destroyed slot image does not break a
            // room event; Deselect does the same with alpha 0.5.
            try {
                var c = slotImage.color;
                c.a = 1f;
                slotImage.color = c;
            } catch(MissingReferenceException) {}
        }

        private void Deselect()
        {
            try {
                var c = slotImage.color;
                c.a = 0.5f;
                slotImage.color = c;
            } catch(MissingReferenceException){}
        }

        public void Unhighlight()
        {
            int childIndex = 0;
            // Targets child 1 when present, otherwise child 0, which is the item image itself.
            if(transform.childCount > 1)
            childIndex = 1;
            transform.GetChild(childIndex).GetComponent<Image>().enabled = false;
        }

        public void Highlight()
        {
            int childIndex = 0;
            if(transform.childCount > 1)
                childIndex = 1;
            transform.GetChild(childIndex).GetComponent<Image>().enabled = true;
        }

        private void EnableTouches()
        {
            if(tapGesture == null) {
                // The TapGesture is looked up lazily on the same GameObject.
                tapGesture = GetComponent<TapGesture>();
            }
            tapGesture.Tapped += tapHandler;

        }

        private void DisableTouches()
        {
            if(tapGesture != null) {
                tapGesture.Tapped -= tapHandler;
            }
        }

        private void tapHandler(object sender, EventArgs e)
        {
            if(state != IconState.Idle || string.IsNullOrEmpty(itemName)) {
                return;
            }

            Logger.LogUI("Clicked inventory item {0}", itemName);
            // Bounces before the transition check, so a tap during a room transition still gets
            // feedback but opens nothing.
            Bounce();

            if(RoomManager.Instance.state == RoomManager.RoomManagerState.Transition) {
                return;
            }
            RoomManager.Instance.showRoom(itemName);
            Select();
            Unhighlight();
        }

        #region Slot Management

        /// <summary>
        /// Must run before SetPlayerDatum, which refuses a datum whose name differs from itemName;
        /// it leaves isDraggable unchanged.
        /// </summary>
        public void SetLibraryItem(LibraryItem libraryItem)
        {
            itemName = libraryItem.name;
            if(libraryItem.silhouetteIcon != null) {
                itemSilhouette = libraryItem.silhouetteIcon;
            } else {
                itemSilhouette = defaultSilhouette;
            }
            itemImage.sprite = itemSilhouette;
            itemImage.enabled = true;
            isFilled = false;
            Deselect();
        }

        public void SetPlayerDatum(PlayerDatum playerItem)
        {
            if(playerItem.name != itemName) {
                Logger.LogUIError("Can't set player item {0} into library item {1}", playerItem.name, itemName);
                return;
            }
            Logger.LogUI("Enabling slot for item '{0}'", playerItem.name);
            itemSprite = Library.GetIcon(playerItem.name, playerItem.state);
            itemImage.sprite = itemSprite;
            itemImage.enabled = true;
            // Made tappable first, then switched off again if the player is already in this item's
            // room; only items outside that room are highlighted when unseen.
            isDraggable = true;
            isFilled = true;
            Deselect();
            if(RoomManager.Instance.currentRoom == itemName) {
                Select();
                isDraggable = false;
            }
            else if(PlayerManager.ItemIsUnseen(playerItem)) {
                Logger.LogUI("Highlighting '{0}' based on setting player datum", playerItem.name);
                Highlight();
            }
        }

        public void setBlank()
        {
            itemImage.sprite = null;
            itemImage.enabled = false;
            // A null itemName makes taps and room events ignore the slot.
            itemName = null;
            isDraggable = false;
            isFilled = false;
            Deselect();
            Unhighlight();
        }
        #endregion

        #region Dragging
        public void GrabItem()
        {
            Logger.LogUI("Grabbing {0}", itemName);
            // Reparents the image to the drawer canvas so it leaves the slot's hierarchy while
            // dragged; Reset brings it back.
            itemObject.SetParent(DrawerController.Instance.GetCanvas());
            if(GameManager.onItemDragged != null) {
                GameManager.onItemDragged(itemName);
            }
        }

        public void ReleaseItem()
        {
            Logger.LogUI("{0} released", itemName);
            if(!GameManager.IsDragging) {
                return;
            }
            // Hit-tests at the world position of the item rect's center, where the dragged image
            // is now.
            Toolkit.IUsable usable = Toolkit.Util.InteractiveScriptUnderScreenPoint(itemRectTransform.TransformPoint(itemRectTransform.rect.center));
            if(usable != null) {
                Logger.LogUI("Player dragged item {0} on to IUsable {1}", itemName, usable);
                // The item is marked Seen before the usable receives it.
                PlayerManager.SetItemFlag(PlayerManager.GetItem(itemName), PlayerFlagType.Seen);
                usable.OnUsed(itemName);
                StartCoroutine(ScaleAnim());
            } else {
                Logger.LogUI("Player dragged item {0} from inventory on to nothing.", itemName);
                StartCoroutine(TranslationAnim());
            }
        }

        public void DestroySlot()
        {
            Reset();
            Destroy(gameObject);
        }

        public void Reset()
        {
            // Stopping coroutines first cancels any animation that would later call Reset again;
            // state is then set to Idle in case a bounce was cut off.
            StopAllCoroutines();
            // Detaching first makes SetParent below re-add the image even if it is already a
            // child; both keep its local placement.
            if(itemObject.parent == transform) {
                itemObject.SetParent(null, false);
            }
            state = IconState.Idle;
            itemObject.SetParent(transform, false);
            itemObject.SetAsFirstSibling();
            // Clears the global drag flag, so a later ReleaseItem returns early until a new drag
            // sets it.
            GameManager.IsDragging = false;
            itemObject.localScale = initialItemScale;
        }
        #endregion
        #region Cursor
        public void HoverCheck()
        {
            Toolkit.IUsable usable = Toolkit.Util.InteractiveScriptUnderScreenPoint(itemRectTransform.TransformPoint(itemRectTransform.rect.center));
            if(usable != null) {
                usable.OnHover(itemName);
            }
        }
        #endregion
        #region UI Interaction

        public void Bounce()
        {
            if(state == IconState.Idle) {
                StartCoroutine("BounceAnim");
            }
        }

        #endregion

        private Vector3 GetSlotPosition()
        {
            // Screen height over the drawer's reference height scales rect sizes to screen units;
            // at 1536 over 768, a 100-unit-wide item shifts the target x left by 100.
            float screenScale = Screen.height / DrawerController.Instance.referenceHeight;
            return new Vector3(transform.position.x - itemRectTransform.rect.width * screenScale / 2, transform.position.y - itemRectTransform.rect.height * screenScale / 2, transform.position.z);
        }
        #region Animations
        /// <summary>
        /// Steps of about 0.01 s over 0.1 s, roughly ten, grow the image from 80% to its initial
        /// scale.
        /// </summary>
        private IEnumerator BounceAnim()
        {
            float t = 0f;
            float delta = 0.01f;
            float duration = 0.1f;
            state = IconState.Busy;
            while(t < duration) {
                itemObject.localScale = Vector3.Slerp(initialItemScale * 0.8f, initialItemScale, (t / duration));
                t += delta;
                yield return new WaitForSeconds(delta);
            }
            state = IconState.Idle;
        }

        private IEnumerator TranslationAnim()
        {
            float t = 0f;
            float delta = 0.01f;
            float duration = 0.1f;
            var worldStartPosition = itemRectTransform.position;
            while(t < duration) {
                // The target is recomputed each step, then Reset snaps the image back into the
                // slot.
                itemRectTransform.position = Vector3.Slerp(worldStartPosition, GetSlotPosition(), (t / duration));
                t += delta;
                yield return new WaitForSeconds(delta);
            }
            Reset();
        }

        /// <summary>
        /// Shrinks to a quarter of the scale at release, drops back into the slot at that size,
        /// grows back to the initial scale over a second 0.05 s phase, then Reset finishes.
        /// </summary>
        private IEnumerator ScaleAnim()
        {
            float t = 0f;
            float delta = 0.01f;
            float duration = 0.05f;
            var endScale = itemObject.localScale * 0.25f;
            var startScale = initialItemScale;
            while(t < duration) {
                itemObject.localScale = Vector3.Slerp(startScale, endScale, (t / duration));
                t += delta;
                yield return new WaitForSeconds(delta);
            }
            itemObject.SetParent(transform, false);
            itemObject.SetAsFirstSibling();
            itemObject.localScale = endScale;
            t = 0;
            while(t < duration) {
                itemObject.localScale = Vector3.Slerp(endScale, startScale, (t / duration));
                t += delta;
                yield return new WaitForSeconds(delta);
            }
            Reset();
        }

        #endregion

    }
}
