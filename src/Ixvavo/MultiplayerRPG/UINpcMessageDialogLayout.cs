/*
 * Fills a talk dialog with one cloned menu button per option and removes them all on clear.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class UINpcMessageDialogLayout : UINpcDialogLayoutBase
    {
        public UINpcDialogMenu uiMenuPrototype;
        public Transform menuContainer;

        protected override void SetupLogic(int dialogIndex, NpcDialog dialog)
        {
            if (menuContainer != null && uiMenuPrototype != null)
            {
                // Menu index i is the option's position in dialog.menus, which that button sends
                // back when clicked.
                for (var i = 0; i < dialog.menus.Length; ++i)
                {
                    var menu = dialog.menus[i];
                    var newMenu = Instantiate(uiMenuPrototype);
                    newMenu.Setup(dialogIndex, i, menu);
                    newMenu.transform.SetParent(menuContainer);
                    newMenu.transform.localScale = Vector3.one;
                    newMenu.gameObject.SetActive(true);
                }
            }
        }

        protected override void ClearLogic()
        {
            if (menuContainer != null)
            {
                // Every child of the container is destroyed, not only spawned menus; Unity defers
                // Destroy to the end of the frame, so the loop still visits each child.
                foreach (Transform child in menuContainer)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }
}
