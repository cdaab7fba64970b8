/*
 * Keeps a single persistent in-game controller object that can be shown or hidden, firing events
 * on each change, and reports whether the mouse is over one of its registered controller objects.
 * The first instance becomes Singleton, survives scene loads and starts deactivated, while later
 * copies destroy themselves. The static activate and deactivate helpers do nothing while no
 * Singleton exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class UIInGameCharacterController : MonoBehaviour
    {
        public UnityEvent onActivate;
        public UnityEvent onDeactivate;

        public GameObject[] controllerGameObjects;

        public static UIInGameCharacterController Singleton { get; protected set; }

        protected virtual void Awake()
        {
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            // Deactivating in Awake hides the object from the start and fires onDeactivate once.
            Deactivate();
        }

        public static bool IsActive()
        {
            return Singleton != null && Singleton.gameObject.activeInHierarchy;
        }

        public static void ActivateSingleton()
        {
            if (Singleton == null)
                return;
            Singleton.Activate();
        }

        public static void DeactivateSingleton()
        {
            if (Singleton == null)
                return;
            Singleton.Deactivate();

        }

        /// <summary>
        /// Raycasts all UI under the mouse through the current EventSystem and tests only the
        /// first, frontmost hit against controllerGameObjects, so a controller covered by another
        /// UI element counts as not under the pointer. Only exact object equality is tested, so a
        /// hit on a child of a listed object does not match.
        /// </summary>
        public static bool IsPointerOverAnyController()
        {
            var pointer = new PointerEventData(EventSystem.current);
            pointer.position = Input.mousePosition;
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);
            foreach (var result in raycastResults)
            {
                foreach (var obj in Singleton.controllerGameObjects)
                {
                    if (result.gameObject == obj)
                        return true;
                }
                break; // Not check all game objects, just first game object
            }
            return false;
        }

        /// <summary>
        /// The object is activated before onActivate is invoked, so listeners see it active.
        /// </summary>
        public virtual void Activate()
        {
            gameObject.SetActive(true);
            if (onActivate != null)
                onActivate.Invoke();
        }

        /// <summary>
        /// onDeactivate is invoked while the object is still active, and only then is it hidden.
        /// </summary>
        public virtual void Deactivate()
        {
            if (onDeactivate != null)
                onDeactivate.Invoke();
            gameObject.SetActive(false);
        }
    }
}
