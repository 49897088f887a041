/*
 * Drives a pop-up panel of six favorite talent-graph slots that can save the current graph into a
 * slot, load a slot back into the current graph, or rename a slot. A state flag gates button
 * clicks, so input is only handled after the open animation ends and while no confirmation pop-up
 * or on-screen keyboard is pending. Save and load go through a yes/no pop-up that calls back by
 * method name. Rename is finished in Update by polling the touch keyboard. Slot data lives in the
 * current save data's favorite list, which is padded to the slot count on every open.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoFavoriteMenu : MonoBehaviour
{
    /// <summary>
    /// Buttons are ignored in this state: during open/close animations, while a pop-up waits for an
    /// answer, and while the keyboard is up.
    /// </summary>
    private const int STATE_ANIMATING = 0;
    private const int STATE_UPDATE = 1;


    public GameObject contentObj;
    public UISprite maskSprite;
    public MonoFavoriteItem itemPrototype;
    public UIButton saveButton;
    public UIButton loadButton;
    public UIButton renameButton;
    public UIButton closeButton;
    public UILabel saveBtnLabel;
    public UILabel loadBtnLabel;
    public UILabel renameBtnLabel;
    public UILabel closeBtnLabel;

    /// <summary>
    /// Six slot views; index 0 is the prototype placed in the scene, and the rest are clones of it.
    /// </summary>
    private MonoFavoriteItem[] favoriteItems;
    /// <summary>
    /// Slot chosen when a button was pressed; the pop-up callbacks and the rename step in Update
    /// read it later.
    /// </summary>
    private MonoFavoriteItem tempItem;
    private TouchScreenKeyboard keyboard;

    private int menuState;

    private PageTalent pageTalent;

    /// <summary>
    /// Must run before open, because it builds the slot views that loadFavorite fills. It also
    /// starts the panel hidden.
    /// </summary>
    public void init()
    {
        gameObject.SetActive(false);

        favoriteItems = new MonoFavoriteItem[6];
        for (int i = 0; i < favoriteItems.Length; i++)
        {
            if (i == 0) {
                favoriteItems[i] = itemPrototype;
            } else {
                // Clones go under the prototype's parent and copy its local scale, so they appear
                // the same size as the original.
                GameObject newObj = Instantiate(itemPrototype.gameObject);
                newObj.transform.SetParent(itemPrototype.transform.parent);
                newObj.transform.localScale = itemPrototype.transform.localScale;
                favoriteItems[i] = newObj.GetComponent<MonoFavoriteItem>();
            }

            favoriteItems[i].itemIndex = i;
            // Only the first slot starts selected, so the toggle group has a starting choice.
            favoriteItems[i].toggle.startsActive = (i == 0);
            // Lays the slots out in two columns of three rows from the prototype's position; for
            // example, i = 3 gives offset (255, -190), which is the right column of the second
            // row.
            favoriteItems[i].transform.localPosition = itemPrototype.transform.localPosition + new Vector3(255 * (i % 2), -190 * (i / 2), 0);
        }

        UIEventListener.Get(saveButton.gameObject).onClick = onButtonClick;
        UIEventListener.Get(loadButton.gameObject).onClick = onButtonClick;
        UIEventListener.Get(renameButton.gameObject).onClick = onButtonClick;
        UIEventListener.Get(closeButton.gameObject).onClick = onButtonClick;
        saveBtnLabel.text = GameSystem.GetText("TEXT_BTN_SAVE");
        loadBtnLabel.text = GameSystem.GetText("TEXT_BTN_LOAD");
        renameBtnLabel.text = GameSystem.GetText("TEXT_BTN_RENAME");
        closeBtnLabel.text = GameSystem.GetText("TEXT_BTN_CLOSE");
    }

    private void onButtonClick(GameObject btnObj)
    {
        if (menuState != STATE_UPDATE) {
            return;
        }

        // The slot to act on is whichever toggle is active in toggle group 10.
        tempItem = UIToggle.GetActiveToggle(10).GetComponent<MonoFavoriteItem>();
        if (btnObj == saveButton.gameObject) {
            GAudio.PlaySFX("SFX/decision3", false);
            // Leaving UPDATE here blocks further clicks until onSaveCheck runs.
            menuState = STATE_ANIMATING;

            string msg = GameSystem.GetText("TEXT_POPUP_SAVE_TALENT");
            msg = msg.Replace("[name]", tempItem.getFavoriteName());
            // The pop-up calls onSaveCheck on this object by name, passing the index of the chosen
            // button.
            MonoPopup.Pop().popup(msg, new string[] { GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO") }, gameObject, "onSaveCheck");
        } else if (btnObj == loadButton.gameObject) {
            GAudio.PlaySFX("SFX/decision3", false);
            menuState = STATE_ANIMATING;

            string msg = GameSystem.GetText("TEXT_POPUP_LOAD_TALENT");
            msg = msg.Replace("[name]", tempItem.getFavoriteName());
            MonoPopup.Pop().popup(msg, new string[] { GameSystem.GetText("TEXT_BTN_YES"), GameSystem.GetText("TEXT_BTN_NO") }, gameObject, "onLoadCheck");
        } else if (btnObj == renameButton.gameObject) {
            GAudio.PlaySFX("SFX/decision3", false);
            menuState = STATE_ANIMATING;
            // State stays ANIMATING until Update sees the keyboard close.
            keyboard = TouchScreenKeyboard.Open(tempItem.getFavoriteName());
        } else if (btnObj == closeButton.gameObject) {
            GAudio.PlaySFX("SFX/cursor10", false);
            close();
        }
    }

    private void onSaveCheck(int selection)
    {
        // Selection 0 is the first label passed, the yes button; any other answer only restores
        // input.
        if (selection == 0) {
            SaveData data = GameSystem.CurrentData;
            // Copies the current graph into the chosen slot's stored graph, then redraws the slot
            // from that stored data.
            data.favoriteGraphs[tempItem.itemIndex].copyGraph(data.currentGraph);
            tempItem.setItemData(data.favoriteGraphs[tempItem.itemIndex]);
        }

        menuState = STATE_UPDATE;
    }

    private void onLoadCheck(int selection)
    {
        if (selection == 0) {
            SaveData data = GameSystem.CurrentData;
            // Loading overwrites the current graph. The talent page is told to redraw, then the
            // menu closes.
            data.currentGraph.copyGraph(data.favoriteGraphs[tempItem.itemIndex]);
            pageTalent.refreshTalentGraph();
            close();
            // Returning here skips restoring UPDATE, so input stays blocked while the close
            // animation runs and the panel is deactivated.
            return;
        }

        menuState = STATE_UPDATE;
    }

    /// <summary>
    /// The given talent page is kept so a confirmed load can refresh it.
    /// </summary>
    public void open(PageTalent pageTalent)
    {
        this.pageTalent = pageTalent;
        gameObject.SetActive(true);
        menuState = STATE_ANIMATING;
        loadFavorite();
        contentObj.transform.localScale = Vector3.zero;
        maskSprite.alpha = 0;
        // Grows the content with a back-ease while fading the mask to 0.5 over 0.3 s. After that,
        // setState is invoked by name to allow input again.
        CocosAction.RunAction(gameObject,
            CCSequence.Create(
                CCSpawn.Create(
                    CCEaseBackOut.Create(
                        CCScaleTo.Create(contentObj, 0.3f, Vector3.one)
                    ),
                    CCNGUIAlphaTo.Create(0.3f, maskSprite, 0, 0.5f)
                ),
                CCCallFunc.Create(gameObject, "setState", STATE_UPDATE)
            )
        );
    }

    public void close()
    {
        menuState = STATE_ANIMATING;
        CocosAction.RunAction(gameObject,
            CCSequence.Create(
                CCSpawn.Create(
                    CCEaseBackIn.Create(
                        CCScaleTo.Create(contentObj, 0.3f, Vector3.zero)
                    ),
                    CCNGUIAlphaTo.Create(0.3f, maskSprite, 0.5f, 0)
                ),
                CCSetActive.Create(gameObject, false)
            )
        );
    }

    /// <summary>
    /// Returns true until the close sequence deactivates the object, so it also returns true during
    /// the closing animation.
    /// </summary>
    public bool isMenuOpening()
    {
        return gameObject.activeSelf;
    }

    private void setState(int state)
    {
        this.menuState = state;
    }

    private void loadFavorite()
    {
        List<TalentGraph> favorites = GameSystem.CurrentData.favoriteGraphs;

        // Pads the saved list up to six graphs named by position. For example, with four stored
        // graphs, it adds "No.5" and "No.6". Entries past the sixth are kept but never shown.
        while (favorites.Count < favoriteItems.Length)
        {
            TalentGraph graph = new TalentGraph();
            graph.name = "No." + (favorites.Count + 1);
            favorites.Add(graph);
        }
        for (int i = 0; i < favoriteItems.Length; i++)
        {
            favoriteItems[i].setItemData(favorites[i]);
        }
    }

    void Update()
    {
        if (keyboard != null)
        {
            // A confirmed name is written to both the slot view and the saved graph. A cancelled
            // edit changes neither.
            if (keyboard.done && !keyboard.wasCanceled) {
                string name = keyboard.text;
                tempItem.setFavoriteName(name);
                GameSystem.CurrentData.favoriteGraphs[tempItem.itemIndex].name = name;
            }
            // Input is restored only once the keyboard is no longer active, whether it was
            // confirmed or cancelled.
            if (!keyboard.active) {
                keyboard = null;
                menuState = STATE_UPDATE;
            }
        }
    }
}
