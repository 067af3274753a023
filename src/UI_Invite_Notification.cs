using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Singleton pop-up that survives scene loads; a second copy destroys itself in Awake, so button
/// listeners are only wired once.
/// </summary>
public class UI_Invite_Notification : MonoBehaviour
{
	public static UI_Invite_Notification instance;

	[SerializeField] RectTransform backround;
	[SerializeField] RectTransform foreground;
	[SerializeField] CanvasGroup gradient;
	[SerializeField] Image profilePic;
	[SerializeField] TextMeshProUGUI playerName;
	[SerializeField] TextMeshProUGUI inviteString;
	[SerializeField] TextMeshProUGUI notice;
	[SerializeField] TextMeshProUGUI gameMode;
	[SerializeField] TextMeshProUGUI acceptText;
	[SerializeField] TextMeshProUGUI denyText;
	[SerializeField] GameObject barParent;
	[SerializeField] Button accept;
	[SerializeField] Button deny;

	[SerializeField] Int_Reference MainMenuPanel;
	[SerializeField] PlayerInfo myInfo;
	PlayerSaveObj playerSave;

	const int timeToRespond = 12;
	bool showingNotice = false;
	bool inStory = false;

	PlayerInfo currentPlayer;
	string currentRoom;
	int currentRoomType;

	UnityEngine.Events.UnityAction acceptAction;
	UnityEngine.Events.UnityAction declineAction;

	Coroutine imageRoutine;

	/// <summary>
	/// Only the first instance registers Accept and Decline on the buttons; the rest are destroyed
	/// before doing anything.
	/// </summary>
	private void Awake()
	{
        if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this.gameObject);
			accept.onClick.AddListener(Accept);
			deny.onClick.AddListener(()=>{
				Decline(RejectionReason.declined);
			});
		}
		else
			Destroy(this.gameObject);
	}

	private void Start()
	{
		MainMenuPanel = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
	}

	void SetText() {
		Text_Resrouces tmp = GetComponent<Text_Resrouces>();
		tmp.Get_String("MenuStringTable", "INVITE_ACCEPT", acceptText);
		tmp.Get_String("MenuStringTable", "INVITE_DENY", denyText);
		tmp.Get_String("MenuStringTable", "INVITE_STRING", inviteString);
	}
	
	public void Show_Notice(PlayerInfo player, string roomID, int roomType, UnityEngine.Events.UnityAction acceptAction, UnityEngine.Events.UnityAction declineAction)
    {
		// A notice already on screen is never replaced; the new request retries every 0.1 seconds
		// until the closing notice clears showingNotice 1.2 seconds after it starts to close.
		if (showingNotice) {
			LeanTween.delayedCall(0.1f, () => { Show_Notice(player, roomID, roomType, acceptAction, declineAction); });
			return;
		}


        MainMenuPanel = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
		playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        Text_Resrouces textRes = GetComponent<Text_Resrouces>();

		if (playerSave.lightSkin) {
			Color bkgColor;
			ColorUtility.TryParseHtmlString("#330000", out bkgColor);
			foreground.GetComponent<Image>().color = bkgColor;
		}
		else {
			Color bkgColor;
			ColorUtility.TryParseHtmlString("#301D36", out bkgColor);
			foreground.GetComponent<Image>().color = bkgColor;
		}

		// Only the main menu and story scenes can show an invite; any other scene declines this one
		// at once with inGame, without showing anything or setting showingNotice.
		if (SceneManager.GetActiveScene().name == "MainMenu_Secene")
		{
			textRes.Get_String("MenuStringTable", "INVITE_NOTICE", notice);
			inStory = false;
		} else if (SceneManager.GetActiveScene().name == "Story_Scene")
		{
			textRes.Get_String("MenuStringTable", "INVITE_NOTICE_BOOKMARK", notice);
			inStory = true;
		} else {
			this.declineAction = declineAction;
			Decline(RejectionReason.inGame);
			return;
		}

        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_PassiveNotification");

		// Set before any tween so a second invite arriving now waits instead of overwriting the
		// fields below.
		showingNotice = true;
		SetText();

		currentPlayer = player;
		currentRoom = roomID;
		currentRoomType = roomType;
		// Stored per notice and invoked later by Accept or Decline, so a queued invite keeps its
		// own callbacks.
		this.acceptAction = acceptAction;
		this.declineAction = declineAction;

		playerName.text = player.name;

		// Any roomType other than 0 or 1 leaves gameMode holding the text from the previous
		// notice.
		if (roomType == 0) // A new game normal game
        {
			textRes.Get_String("MenuStringTable", "INVITE_STANDARD", gameMode);
        }
		else if(roomType == 1) // A new game takeover game
        {
			textRes.Get_String("MenuStringTable", "INVITE_TAKEOVER", gameMode);
        }

		imageRoutine = StartCoroutine(Set_Image(player.Icon));

		transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 1f; ;
        transform.GetChild(0).GetComponent<CanvasGroup>().interactable = true;
        transform.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = true;

        // The bar's right offset starts at 30 and SetBar grows it to 615 over 12 seconds, matching
        // timeToRespond, so the bar empties exactly when the timeout fires.
        barParent.transform.GetChild(1).GetComponent<RectTransform>().SetRight(30);

		LeanTween.cancel(barParent.gameObject);
		LeanTween.value(barParent.gameObject, SetBar, 30f, 615f, 12);
		// The timeout is keyed on denyText so Accept and Decline can cancel just this call without
		// touching other tweens.
		LeanTween.delayedCall(denyText.gameObject, timeToRespond, ()=>{
			Decline(RejectionReason.timedOut);
		});

		LeanTween.cancel(backround);
		LeanTween.moveX(backround, -2.6f, 0.5f).setEaseOutExpo();
		LeanTween.delayedCall(gameObject, 0.2f, () =>
		{
			LeanTween.cancel(foreground);
			LeanTween.moveX(foreground, -2.6f, 0.5f).setEaseOutExpo();
		});

		gradient.alpha = 0f;
		LeanTween.delayedCall(gameObject, 0.2f, () =>
		{
			LeanTween.cancel(profilePic.transform.parent.parent.gameObject);
			LeanTween.alphaCanvas(profilePic.transform.parent.parent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
			LeanTween.cancel(playerName.transform.parent.gameObject);
			LeanTween.alphaCanvas(playerName.transform.parent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

			LeanTween.cancel(gradient.gameObject);
			LeanTween.alphaCanvas(gradient, 1f, 0.5f).setEaseOutExpo();

			LeanTween.cancel(accept.transform.parent.gameObject);
			LeanTween.alphaCanvas(accept.transform.parent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            accept.transform.parent.GetComponent<CanvasGroup>().interactable = true;
            accept.transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = true;
		});

		// Keyed on barParent, so Close_Notice cancelling barParent also stops this fade-in if the
		// notice closes within 0.5 seconds.
		LeanTween.delayedCall(barParent, 0.5f, () =>
		{
            LeanTween.cancel(barParent.transform.GetChild(0).gameObject);
            LeanTween.cancel(barParent.transform.GetChild(1).gameObject);

            LeanTween.alphaCanvas(barParent.transform.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(barParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        });
	}

    void SetBar(float value) {
		barParent.transform.GetChild(1).GetComponent<RectTransform>().SetRight(value);
    }

    /// <summary>
    /// Accept always plays the sound and invokes acceptAction, even when no notice was showing;
    /// only Close_Notice depends on showingNotice.
    /// </summary>
    public async void Accept()
	{
		// Cancels the pending timeout so it cannot also decline after the player accepted.
		LeanTween.cancel(denyText.gameObject);

		if (showingNotice)
			Close_Notice();
			// In the story scene the bookmark is saved before loading, and the loading canvas
			// starts one second later with the same panel value 4 as the menu path.
			if (inStory)
			{
				MainMenuPanel.value = 4;
				story.storyMaster.SaveBookmark();

				var loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
				LeanTween.delayedCall(1f, () =>
				{
					loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1);
				});
			}
			else
            { 
				// Close all UI_Lobby
				GameObject[] uiLobbies = GameObject.FindGameObjectsWithTag("UI_Lobby");

				// Lobbies are found by tag, so any lobby UI without the UI_Lobby tag stays open.
				if (uiLobbies.Length >= 1)
					foreach (GameObject temp in uiLobbies)
						Destroy(temp.gameObject);

				MainMenuPanel.value = 4;

				// CloseOpen fires two seconds later, after the close tweens here have finished.
				LeanTween.delayedCall(2, ()=> {
					EventManager.TriggerEvent("CloseOpen");
				});
			}

			// Play sound
            AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationDeny");

			// Invoke external function if needed
			if (acceptAction != null)
				acceptAction.Invoke();
	}

	public void Decline(RejectionReason reason)
	{
		// Cancels the timeout so a manual decline cannot be followed by a second timedOut decline.
		LeanTween.cancel(denyText.gameObject);

		if (showingNotice)
			Close_Notice();

		// Play sound
		AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationDeny");

		// Invoke external function if needed
		if (declineAction != null)
			declineAction.Invoke();
	}

	void Close_Notice()
	{
		// Cancels every delayed call keyed on this object, including the open staggers, so a close
		// started mid-open does not fade elements back in.
		LeanTween.cancel(gameObject);
		
		LeanTween.cancel(accept.transform.parent.gameObject);
		// The accept group only fades to half, but it stops taking input at once so a second click
		// cannot accept again.
		LeanTween.alphaCanvas(accept.transform.parent.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
		accept.transform.parent.GetComponent<CanvasGroup>().interactable = false;
		accept.transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;

		transform.GetChild(0).GetComponent<CanvasGroup>().interactable = false;
		transform.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;

		LeanTween.cancel(barParent);
		LeanTween.cancel(barParent.transform.GetChild(0).gameObject);
		LeanTween.cancel(barParent.transform.GetChild(1).gameObject);
		LeanTween.alphaCanvas(barParent.transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
		LeanTween.alphaCanvas(barParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
		
		LeanTween.cancel(profilePic.transform.parent.parent.gameObject);
		LeanTween.alphaCanvas(profilePic.transform.parent.parent.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
		LeanTween.cancel(playerName.transform.parent.gameObject);
		LeanTween.alphaCanvas(playerName.transform.parent.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
		
		LeanTween.cancel(gradient.gameObject);
		LeanTween.alphaCanvas(gradient, 0f, 0.5f).setEaseOutExpo();

		LeanTween.cancel(foreground);
		LeanTween.moveX(foreground, -760, 0.5f).setEaseOutExpo();
		LeanTween.delayedCall(gameObject, 0.2f, () =>
		{
			LeanTween.cancel(backround);
			LeanTween.moveX(backround, -780, 0.5f).setEaseOutExpo();
		});

		// Both 1.2 second calls wait for the 0.2 second stagger plus the 0.5 second slide to
		// finish before clearing the picture and releasing showingNotice.
		LeanTween.delayedCall(gameObject, 1.2f, () =>
		{
			profilePic.sprite = null;
			// Stop coroutine
			if (imageRoutine != null)
            {
				StopCoroutine(imageRoutine);
				transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 0f;
			}
		});
		LeanTween.delayedCall(gameObject, 1.2f, () =>
		{
			showingNotice = false;
			return;
		});
	}
	
    /// <summary>
    /// Tints the picture black while the graphic loads, then fades to white over 0.1 seconds; the
    /// sprite is set only after the task completes.
    /// </summary>
    IEnumerator Set_Image(string imgToLoad)
    {
        Task<Sprite> imgReq = Resource_Master.Get_Graphic(imgToLoad);

		profilePic.GetComponent<Image>().color = UnityEngine.Color.black;

		// Polled each frame rather than awaited so StopCoroutine in Close_Notice can abandon the
		// load.
		while (!imgReq.IsCompleted)
            yield return null;

		LeanTween.value(profilePic.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
		{
            profilePic.color = UnityEngine.Color.Lerp(UnityEngine.Color.black, UnityEngine.Color.white, val);
        }).setEaseOutExpo();

		profilePic.GetComponent<Image>().sprite = imgReq.Result;
    }

    public enum RejectionReason
	{
		declined, timedOut, inGame
	}
}
