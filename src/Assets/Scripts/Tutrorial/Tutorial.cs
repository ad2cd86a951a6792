/*
 * Runs a guided tutorial over the station UI by dimming the screen and placing a highlighted
 * cut-out (hole) and a click field over one real control at a time, together with tip text, an
 * animated pointer and chat-style dialogue messages. Each phase step is a coroutine that Awake
 * registers in _tutorial_steps under a TutorialSteps key. StartTutorialPhase casts steps_count to
 * that enum and runs the matching coroutine, and NextStep raises steps_count unless a repeating
 * quest is active. Inside a step, MoveTip places the highlight, and ActivateButton wires the click
 * field so that one press forwards the click to the real control and also runs a callback such as
 * ActionClick. The coroutine then polls shared flags such as _isActionComplete and
 * _dialogueSkipped each frame. Finishing a phase posts to the server and then uses the matchmaking
 * client, which loads scene 2 once a match is found; finishing the whole tutorial posts a
 * different request and hides the overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using COSHMMClient;
using JsonParcer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;

/// <summary>
/// Singleton MonoBehaviour. Awake stores the most recently awakened instance in the static instance
/// field, which the static Complete and CompleteTutorial use to start coroutines and reach the
/// overlay objects.
/// </summary>
public class Tutorial : MonoBehaviour
{
	//Перечисления
	public enum TutorialSteps
	{
		/// <summary>
		/// Values start at 0 and follow declaration order. steps_count is cast straight to this
		/// enum, so inserting or reordering members changes which step a given count selects. Only
		/// the first seven members, EnterArsenal through Shipyard (values 0 to 6), have coroutines
		/// registered in Awake, and StartTutorialPhase throws KeyNotFoundException for any other
		/// value.
		/// </summary>
		EnterArsenal,
		ProdArsenal,
		EnterWorkroom,
		EnterHangare,
		BuildAcademy,
		SolarSystem,
		Shipyard,
		SelectWorkroom,
		
		EnterShopShipyard,
		SelectShipyard,
		BuyShipyard,
		BuildShipyard,
		ConfirmShipyard,
		
		EnterShopArsenal,
		SelectArsenal,
		BuyArsenal,
		BuildArsenal,
		ConfirmArsenal,
		
		EnterShopWorkroom,
		BuyWorkroom,
		BuildWorkroom,
		ConfirmWorkroom,
		
		EnterShipyard,
		ClickEnterShipyard,
		ProdCorp,
		Confirm1,
		ProdGun,
		Confirm2,
		Prod2Gun,
		Confirm3,
		
		DragModules,
		ExitToStation,
		EnterMap,
		SelectSector,
		SelectShip,
		SendShip,
		SetCrew,
		PressConfirm,
	}
	/// <summary>
	/// Overwritten from steps_count by StartTutorialPhase. SetCurrentStepsQuest branches on it, and
	/// SkipSteps uses it as the step to restart.
	/// </summary>
	public TutorialSteps currentStep = TutorialSteps.EnterShopArsenal;
	
	//Подсказки
	public List<UnityEngine.UI.Button> steps;
	/// <summary>
	/// hole is the visible cut-out over the current target, and clickField is the button stacked on
	/// it that receives the player's press. MoveTip sizes and places both of them, and the steps
	/// show or hide them as a pair.
	/// </summary>
	public GameObject blackScreen, hole, clickField, tipObject;
	public Text tipText;
	/// <summary>
	/// These are real UI controls that the tutorial highlights. A press on the click field reaches
	/// them by invoking their Button onClick, so each of them must carry a Button component.
	/// </summary>
	public GameObject confirmBuildButton, enterButton, confButton, boostprodButton, boostBuildButton, stationButton,
		arsenalTab, hangareTab, modTab, exitButton, mapButton, sectorButton, sendShipButton, equipButton, assemblyShip,
		shipList, hangareShips, shipsInSector, closeAssembleShipsButton;

	//Поля для перетаскивания канвасов
	public GameObject grid, shipGrid, bigPanelDragShip, tutorialObj, dropZone, targetDropZone;

	//Для проверки выполнения квеста
	private int steps_count;

	/// <summary>
	/// Set only by a click-field listener in the SetCrew branch of SetCurrentStepsQuest.
	/// TutorialCor and TutorialOld keep looping until it turns true and then call Complete.
	/// </summary>
	private bool _tutorial_complete = false;
	
	/// <summary>
	/// StartTutorialPhase sets it to true, and NextStep(bool) sets it directly. TutorialOld waits
	/// for it to turn true and then clears it again.
	/// </summary>
	private bool _stepCompleted = false;
	/// <summary>
	/// While true, NextStep runs the same step again instead of incrementing steps_count. This lets
	/// one enum value cover several clicks, which are counted in _repeatsCount.
	/// </summary>
	private bool _repeatQuest = false;
	/// <summary>
	/// Counts how many times a repeating step has run. NextStep resets it to 0 only when it
	/// actually advances to another step.
	/// </summary>
	private int _repeatsCount = 0;
	/// <summary>
	/// Makes the EnterWorkroom branch alternate between pointing at a module and pointing at
	/// confButton on successive runs.
	/// </summary>
	private bool _needConfirm = false;

	public GameObject hangareModulesList;
	//Скролл меню магазина ангара
	public Scrollbar hangareModuleScroll;
	/// <summary>
	/// The steps set these scrollbars directly. shopScroll gets its value from
	/// GetScrollValueForItem, and sectorsScroll is set to 1 before the sector button is highlighted
	/// so that the top of the list shows.
	/// </summary>
	public Scrollbar prodScroll;
	public Scrollbar shopScroll;
	public Scrollbar sectorsScroll;
	public GameObject hangareWindow;

	/// <summary>
	/// Multiplier for Time.fixedDeltaTime in PointerAnimation. With the default fixedDeltaTime of
	/// 0.02 and a speed of 5, the pointer moves 0.1 world units each frame.
	/// </summary>
	[Range(0,10)]
	public float pointerSpeed;
	public RectTransform pointer;
	
	//Singleton
	public static Tutorial instance;

	/// <summary>
	/// Set by TutorialOld to the number of TutorialSteps members.
	/// </summary>
	private int _t_steps_count;
	/// <summary>
	/// Set by SkipSteps. When it is true, the DragModules branch opens the hangar hex and its enter
	/// button itself, because the player never pressed them.
	/// </summary>
	private bool _skipped = false;


	//Пошаговый туториал
	#region PhaseTutorial

	private Coroutine cor;
	/// <summary>
	/// Handle to whichever pointer coroutine is running. MoveTip starts the scale pulse only while
	/// this field is null. Hangare, SolarSystem and Shipyard replace it with PointerAnimation and
	/// stop it between drags.
	/// </summary>
	private Coroutine pointerAnimation;
	/// <summary>
	/// Each step's iterator is created once in Awake. Starting the same key again therefore
	/// continues that iterator from where it stopped; it does not replay the step from its
	/// beginning.
	/// </summary>
	public Dictionary<TutorialSteps, IEnumerator> _tutorial_steps = new Dictionary<TutorialSteps, IEnumerator>();

	/// <summary>
	/// Maps a tutorial phase to the step it starts on. TutorialCor indexes it with
	/// Globals.currentPhase, so a phase without an entry would throw there.
	/// </summary>
	public Dictionary<Globals.TutorialPhase, TutorialSteps> globalPhases = new Dictionary<Globals.TutorialPhase, TutorialSteps>()
	{
		{Globals.TutorialPhase.FirstMeta, TutorialSteps.EnterArsenal},
		{Globals.TutorialPhase.SecondMeta, TutorialSteps.Shipyard}
	};

	/// <summary>
	/// Drag-and-drop targets: dragTarget is the item that ResetDragObj puts the proxy back over,
	/// shipPlaces holds the crew slots, and recrootsList holds the recruits to drag.
	/// </summary>
	public GameObject dragTarget, firstDropRecZone, secondDropRecZone, draggedRecroot, shipPlaces, recrootsList, shipPanel,
		shipWindow, confirmSetCrew;

	#endregion

	public GameObject dialogueWindow;
	/// <summary>
	/// Message slots that Dialogue fills one after another. When the phrases run past the last
	/// slot, the index wraps to 0 and every slot is reset first.
	/// </summary>
	public List<DialogMessage> messages;
	/// <summary>
	/// Used as the hole sprite when the target has no Button or its button image cannot be read.
	/// </summary>
	public Sprite defaultSprite;

	/// <summary>
	/// Set true by SkipDialogue and cleared by ShowDialogue and by Dialogue after each phrase.
	/// Steps wait on it after ShowDialogue to learn that the player has moved on past the dialogue.
	/// </summary>
	private bool _dialogueSkipped = false;
	private Coroutine _currentDialogue;
	private Coroutine _waitCoroutine;
	/// <summary>
	/// Raised by ActionClick when the player presses a click field wired with it. Every wait loop
	/// clears it before arming the next target, so a press that was already counted cannot satisfy
	/// the next wait.
	/// </summary>
	private bool _isActionComplete = false;
	/// <summary>
	/// Module ids that the Hangare and Shipyard drag loops walk through in order. Workroom assigns
	/// {46, 16} before Hangare reads the array, and Shipyard assigns its own list before its drag
	/// loop.
	/// </summary>
	private int[] _modulesForInstall;

	/// <summary>
	/// Calling the iterator methods here only creates their enumerators; none of their bodies run
	/// until StartCoroutine. Awake then publishes the singleton.
	/// </summary>
	void Awake()
	{
		_tutorial_steps.Add(TutorialSteps.EnterArsenal, EnterArsenal());
		_tutorial_steps.Add(TutorialSteps.ProdArsenal, BuildModules());
		_tutorial_steps.Add(TutorialSteps.EnterWorkroom, Workroom());
		_tutorial_steps.Add(TutorialSteps.EnterHangare, Hangare());
		_tutorial_steps.Add(TutorialSteps.BuildAcademy, BuildAcademy());
		_tutorial_steps.Add(TutorialSteps.SolarSystem, SolarSystem());
		_tutorial_steps.Add(TutorialSteps.Shipyard, Shipyard());

		// Assigned after the dictionary is filled. If a second Tutorial wakes, it replaces this
		// reference.
		instance = this;
	}

	public void SkipDialogue()
	{
		// A skip clears the slots, hides the window and stops the coroutine only after Dialogue
		// has shown its last phrase. Before that point the flag alone makes Dialogue move on to
		// its next phrase.
		if (_isDialogueShowed)
		{
			foreach (var msg in messages)
			{
				msg.ResetMessage();
			}
			dialogueWindow.SetActive(false);
			StopCoroutine(_currentDialogue);
		}
		_dialogueSkipped = true;
	}
	/// <summary>
	/// index chooses the first message slot; the steps pass 0 or 1. The flag is cleared before the
	/// coroutine starts, so an earlier skip is not taken as an answer to this dialogue.
	/// </summary>
	public void ShowDialogue(List<string> phrases, int index = 0)
	{
		_dialogueSkipped = false;
		_currentDialogue = StartCoroutine(Dialogue(phrases, index));
	}

	private bool _isDialogueShowed = false;
	/// <summary>
	/// Shows the phrases one at a time in consecutive slots starting at index, waiting for a skip
	/// between phrases but not after the last one. Example with three slots, index 1 and four
	/// phrases: phrases one and two go to slots 1 and 2. i then reaches 3, so every slot resets and
	/// phrase three goes to slot 0 and phrase four to slot 1.
	/// </summary>
	public IEnumerator Dialogue(List<string> phrases, int index)
	{
		// Marks the dialogue as still running, so a skip in the meantime only advances the phrases
		// and does not close the window.
		_isDialogueShowed = false;
		dialogueWindow.SetActive(true);
		for (int i = index, j = 0; j < phrases.Count; i++, j++)
		{
			if (i >= messages.Count)
			{
				i = 0;
				CloseMessages();
			}
			messages[i].Init(phrases[j]);
			// There is no wait after the final phrase. The caller's own wait on _dialogueSkipped
			// holds until the player skips the finished dialogue, and that skip closes it through
			// SkipDialogue.
			if (j + 1 < phrases.Count)
			{
				while (!_dialogueSkipped)
				{
					yield return null;
				}
			}
			// Consumes the skip that advanced this phrase, so the next phrase waits for a new
			// press.
			_dialogueSkipped = false;
			yield return null;
		}
		_isDialogueShowed = true;
	}

	/// <summary>
	/// Resets every slot. Dialogue calls it when the slot index wraps around.
	/// </summary>
	public void CloseMessages()
	{
		for (int i = 0; i < messages.Count; i++)
		{
			messages[i].ResetMessage();
		}
	}

	/// <summary>
	/// Returns a vertical scrollbar value that brings the row holding the first matching item into
	/// view, with 1 meaning the top. Example: 10 items at 4 per row make 3 rows, and an item at
	/// index 5 sits in row 1, so the result is 1 - 1/3 * 1 ≈ 0.667. When nothing matches, FindIndex
	/// returns -1, -1 / 4 is 0 in integer division, and the result is 1.
	/// </summary>
	public float GetScrollValueForItem<T>(List<T> list, int row_count, Predicate<T> predicate)
	{
		var index = list.FindIndex(predicate);
		// index / row_count is integer division, so FloorToInt receives a value that is already
		// whole. list.Count is cast to float first, so CeilToInt rounds a partial last row up.
		return 1f - 1f / Mathf.CeilToInt((float) list.Count / row_count) * Mathf.FloorToInt(index / row_count);
	}

	/// <summary>
	/// Static entry point that runs CompleteTutorial on the singleton, so instance must already be
	/// set by Awake.
	/// </summary>
	public static void Complete()
	{
		instance.StartCoroutine(CompleteTutorial());
	}

	/// <summary>
	/// Posts the token from Tokenizer.GetMd5Hash to the tutorial-complete endpoint and waits for
	/// that request coroutine to return. It then clears StationManager._tutorial, hides the overlay
	/// pieces and sets the phase to Complete.
	/// </summary>
	public static IEnumerator CompleteTutorial()
	{
		var request = new Dictionary<string, string> {{"token", Tokenizer.GetMd5Hash()}};

		var json = JsonParcer.JsonParcer.ToJson(request);
		
		// The overlay is hidden only after this request coroutine has returned.
		yield return instance.StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_COMPLETE_TUTORIAL, json));
		
		StationManager._tutorial = false;
		instance.blackScreen.SetActive(false);
		instance.hole.SetActive(false);
		instance.clickField.SetActive(false);
		instance.tutorialObj.SetActive(false);
		instance.dropZone.SetActive(false);
		
		Globals.currentPhase = Globals.TutorialPhase.Complete;
		yield return null;
	}

	/// <summary>
	/// Entry coroutine for a phase. It either plays the phase on the station through the step
	/// coroutines or hands it to the matchmaking server.
	/// </summary>
	public IEnumerator TutorialCor()
	{
		// Odd phase values are played here. Even values show the download window and go to
		// ConnectToServer instead.
		if (PhaseInit())
		{
			blackScreen.SetActive(true);
			// Simulates a press on the station button before the first step is highlighted.
			stationButton.GetComponent<Button>().onClick.Invoke();
			// steps_count starts at the first step of the current phase. For example, SecondMeta
			// maps to Shipyard, which has value 6.
			steps_count = (int)globalPhases[Globals.currentPhase];
			StartTutorialPhase();
			// Each pass yields at least one frame. The loop ends only after _tutorial_complete is
			// set, and Complete then runs.
			while (!_tutorial_complete)
			{
				 while (!_stepCompleted)
				 {
					 yield return null;
				 }
				 yield return null;
			}

			if (_tutorial_complete)
			{
				Complete();
			}
			yield return null;
		}
		else
		{
			// Shows the download window while the matchmaking connection is made.
			StationManager.instance.downloadWindow.SetActive(true);
			ConnectToServer();
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// True for odd phase values: 1 gives true and 2 gives false.
	/// </summary>
	private bool PhaseInit()
	{
		return (int)Globals.currentPhase % 2 != 0;
	}

	/// <summary>
	/// Linear flow: counts the enum members, shows two dialogue lines and highlights
	/// steps[steps_count]. Each time _stepCompleted turns true, it clears the flag with
	/// NextStep(false) and waits again.
	/// </summary>
	public IEnumerator TutorialOld()
	{
		blackScreen.SetActive(true);
		// Enum.GetValues returns one entry per member, so this equals the number of TutorialSteps
		// values.
		_t_steps_count = Enum.GetValues(typeof(TutorialSteps)).Length;

		stationButton.GetComponent<Button>().onClick.Invoke();

		ShowDialogue(new List<string>{"Так, что у нас осталось: Командный центр, Ангар, чтобы собирать и хранить корабли, Медицинский центр, чтобы лечить команду."}, 1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		ShowDialogue(new List<string>{"Так, для начала построим верфь, чтобы производить корпуса. Капитану явно потребуется новый корабль. Нажми на иконку магазина."}, 1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		hole.SetActive(true);
		clickField.gameObject.SetActive(true);
		// steps must already hold more than steps_count entries at this point, or the indexer
		// throws.
		MoveTip(steps[steps_count].gameObject);
		ActivateButton(steps[steps_count].gameObject);
		while (!_tutorial_complete)
		{
			while (!_stepCompleted)
			{
				yield return null;
			}
			// Clears _stepCompleted so the inner loop waits for the next completion. This overload
			// does not change steps_count.
			NextStep(false);
			yield return null;
		}

		if (_tutorial_complete)
		{
			Complete();
		}

		yield return null;
	}

	/// <summary>
	/// Moves to the next enum step and restarts the step runner. While _repeatQuest is set, it
	/// leaves steps_count and _repeatsCount as they are, so the same step runs again with its
	/// counter intact.
	/// </summary>
	public void NextStep()
	{
		// _repeatsCount is reset only when the tutorial really advances, which keeps a repeating
		// step's progress until it finishes.
		if (!_repeatQuest)
		{
			_repeatsCount = 0;
			steps_count++;
		}
		StartTutorialPhase();
	}

	/// <summary>
	/// Hides the highlight and pointer, drops the click-field listeners so the previous step's
	/// callbacks cannot fire, then swaps the running step coroutine for the one selected by
	/// steps_count.
	/// </summary>
	public void StartTutorialPhase()
	{
		hole.SetActive(false);
		pointer.gameObject.SetActive(false);
		// Removes every listener, including ones that NextStep or ActionClick added to the field.
		clickField.GetComponent<Button>().onClick.RemoveAllListeners();
		tutorialObj.SetActive(false);
		_stepCompleted = true;

		// The enum cast is unchecked: a count past the last member gives a TutorialSteps value
		// with no name, and the dictionary lookup below then throws.
		currentStep = (TutorialSteps) steps_count;

		// Stops the previous step first so that only one step coroutine runs. A step that calls
		// NextStep from its own body is stopped this way.
		if (cor != null)
		{
			StopCoroutine(cor);
		}
		cor = StartCoroutine(_tutorial_steps[currentStep]);
	}

	/// <summary>
	/// Sets _stepCompleted directly without touching steps_count. TutorialOld passes false to wait
	/// for the next completion.
	/// </summary>
	public void NextStep(bool active)
	{
		_stepCompleted = active;
	}

	/// <summary>
	/// Places the hole and click field over new_position. It copies the target button's sprite and
	/// aspect setting so the outline matches, falls back to defaultSprite, takes size from the
	/// target's rect and position from its world position, then shows the hole, the pointer if
	/// requested, and the click field if requested. With enable_click false the field stays hidden,
	/// as in the drag steps.
	/// </summary>
	public void MoveTip(GameObject new_position, bool enable_pointer = true, bool enable_click = true)
	{
		if (new_position.GetComponent<UnityEngine.UI.Button>())
		{
			try
			{
				// A Button whose image is null makes this access throw. The catch then uses
				// defaultSprite.
				hole.GetComponent<Image>().sprite = new_position.GetComponent<UnityEngine.UI.Button>().image.sprite;
				hole.GetComponent<Image>().preserveAspect = new_position.GetComponent<UnityEngine.UI.Button>().image.preserveAspect;
			}
			catch
			{
				hole.GetComponent<Image>().sprite = defaultSprite;
			}
		}
		else
		{
			hole.GetComponent<Image>().sprite = defaultSprite;
		}

		// Resets scale so that any scaling left from an earlier call does not carry over to the
		// new target.
		hole.transform.localScale = Vector2.one;
		clickField.transform.localScale = Vector2.one;

		hole.transform.position = Vector3.zero;
		clickField.transform.position = Vector3.one;

		float new_x = new_position.GetComponent<RectTransform>().rect.x;
		float new_y = new_position.GetComponent<RectTransform>().rect.y;
		float new_width = new_position.GetComponent<RectTransform>().rect.width;
		float new_height = new_position.GetComponent<RectTransform>().rect.height;

		Vector2 new_size;
		// Every branch ends up reading a rect size, so sizeDelta matches the target's local size.
		// Callers that highlight station-grid hexes multiply the result by the grid's scale
		// afterwards, because this size ignores the grid's scaling.
		if (new_position.GetComponent<Image>())
		{
			new_size = new_position.GetComponent<RectTransform>().rect.size;
		}
		else if (GetComponentInParent<Image>())
		{
			new_size = new_position.GetComponentInParent<RectTransform>().rect.size;
		}
		else
		{
			new_size = new_position.GetComponent<RectTransform>().rect.size;
		}

		if (enable_pointer)
		{
			pointer.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}
		hole.GetComponent<RectTransform>().sizeDelta = new_size;
		hole.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		// World position is copied, so the hole lines up with the target even when the two have
		// different parents.
		hole.GetComponent<RectTransform>().SetPositionAndRotation(new_position.GetComponent<RectTransform>().position, Quaternion.identity);

		clickField.GetComponent<RectTransform>().sizeDelta = new_size;
		clickField.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		clickField.GetComponent<RectTransform>().SetPositionAndRotation(new_position.GetComponent<RectTransform>().position, Quaternion.identity);

		hole.SetActive(true);
		pointer.gameObject.SetActive(enable_pointer);
		// The pulse starts only once. pointerAnimation stays non-null afterwards, so later calls
		// keep the pulse that is already running.
		if (pointer.gameObject.activeInHierarchy && pointerAnimation == null)
		{
			pointerAnimation = StartCoroutine(PointerAnimationScale());
		}

		// With enable_click false the target stays highlighted, but no click-field press can be
		// made.
		clickField.SetActive(enable_click);
	}

	/// <summary>
	/// Sizes and places obj over new_position in world space and activates it. A zero width or
	/// height is replaced with 90 by 90, so a 0 x 40 target gives a 90 x 90 box.
	/// </summary>
	public static void Move(GameObject obj, GameObject new_position)
	{
		float new_x = new_position.GetComponent<RectTransform>().rect.x;
		float new_y = new_position.GetComponent<RectTransform>().rect.y;
		float new_width = new_position.GetComponent<RectTransform>().rect.width;
		float new_height = new_position.GetComponent<RectTransform>().rect.height;
		Vector2 new_size = new_position.GetComponent<RectTransform>().rect.size;

		if (new_size.x == 0 || new_size.y == 0)
		{
			new_size = new Vector2(90, 90);
		}

		obj.GetComponent<RectTransform>().sizeDelta = new_size;
		obj.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		obj.GetComponent<RectTransform>().position = new_position.GetComponent<RectTransform>().position;
		obj.SetActive(true);
	}
	
	/// <summary>
	/// Sets the tip text first, then moves the tip object onto the target with Move.
	/// </summary>
	public void MoveAndInitTip(GameObject new_position, string tip_text)
	{
		InitTip(tip_text);
		Move(tipObject, new_position);
	}

	/// <summary>
	/// Updates the text every time; the tip object is activated only if it is inactive.
	/// </summary>
	public void InitTip(string tip_text)
	{
		tipText.text = tip_text;
		if (!tipObject.activeInHierarchy)
		{
			tipObject.SetActive(true);
		}
	}

	/// <summary>
	/// Places obj at the world position given by vector and activates it.
	/// </summary>
	public static void MoveToCell(GameObject obj, Vector2 vector)
	{
		float new_x = vector.x;
		float new_y = vector.y;
		float new_width = 10;
		float new_height = 10;
		obj.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		obj.GetComponent<RectTransform>().position = vector;
		obj.SetActive(true);
	}

	/// <summary>
	/// Puts tutorialObj, which carries the DragAndDropModule proxy, over the item to drag with the
	/// same size and world position.
	/// </summary>
	public void MoveDragObj(GameObject new_position)
	{
		float new_x = new_position.GetComponent<RectTransform>().rect.x;
		float new_y = new_position.GetComponent<RectTransform>().rect.y;
		float new_width = new_position.GetComponent<RectTransform>().rect.width;
		float new_height = new_position.GetComponent<RectTransform>().rect.height;
		Vector2 new_size = new_position.GetComponent<RectTransform>().rect.size;
		tutorialObj.GetComponent<RectTransform>().sizeDelta = new_size;
		tutorialObj.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		tutorialObj.GetComponent<RectTransform>().position = new_position.GetComponent<RectTransform>().position;
		tutorialObj.SetActive(true);
	}

	/// <summary>
	/// Puts the proxy back over dragTarget at alpha 50 of 255, about 20 percent opaque.
	/// SetTransparentDrag lowers the alpha to 0.
	/// </summary>
	public void ResetDragObj()
	{
		// Color32 uses byte channels, so 50 is read out of 255.
		tutorialObj.GetComponent<Image>().color = new Color32(255,255,255,50);
		float new_x = dragTarget.GetComponent<RectTransform>().rect.x;
		float new_y = dragTarget.GetComponent<RectTransform>().rect.y;
		float new_width = dragTarget.GetComponent<RectTransform>().rect.width;
		float new_height = dragTarget.GetComponent<RectTransform>().rect.height;
		Vector2 new_size = dragTarget.GetComponent<RectTransform>().rect.size;
		tutorialObj.GetComponent<RectTransform>().sizeDelta = new_size;
		tutorialObj.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		tutorialObj.GetComponent<RectTransform>().position = dragTarget.GetComponent<RectTransform>().position;
		tutorialObj.SetActive(true);
	}
	public void SetTransparentDrag()
	{
		tutorialObj.GetComponent<Image>().color = new Color32(255,255,255,0);
	}

	/// <summary>
	/// Sizes and places the drop zone over new_position and shows it. The drag loops call it to aim
	/// the drop at targetDropZone or at a crew slot.
	/// </summary>
	private void MoveDropZone(GameObject new_position)
	{
		float new_x = new_position.GetComponent<RectTransform>().rect.x;
		float new_y = new_position.GetComponent<RectTransform>().rect.y;
		float new_width = new_position.GetComponent<RectTransform>().rect.width;
		float new_height = new_position.GetComponent<RectTransform>().rect.height;
		Vector2 new_size = new_position.GetComponent<RectTransform>().rect.size;
		dropZone.GetComponent<RectTransform>().sizeDelta = new_size;
		dropZone.GetComponent<RectTransform>().rect.Set(new_x, new_y, new_width, new_height);
		dropZone.GetComponent<RectTransform>().position = new_position.GetComponent<RectTransform>().position;
		dropZone.SetActive(true);
	}

	/// <summary>
	/// Wires the click field so a press first runs NextStep and then forwards the click to
	/// new_position's Button. Listeners run in the order they were added.
	/// </summary>
	private void ActivateButton(GameObject new_position)
	{
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		// NextStep comes first, so the tutorial advances even if the forwarded click changes the
		// UI.
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => NextStep());
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => new_position.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
	}
	
	/// <summary>
	/// Replaces clickPlace's listeners with action followed by a forwarded click on targetButton.
	/// Most steps pass ActionClick, so the waiting flag is raised before the real control reacts.
	/// </summary>
	public static void ActivateButton(GameObject clickPlace, GameObject targetButton, Action action)
	{
		clickPlace.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		clickPlace.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => action());
		clickPlace.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => targetButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
	}
	/// <summary>
	/// Variant with no forwarded click: the press only runs action.
	/// </summary>
	public static void ActivateButton(GameObject clickPlace, Action action)
	{
		clickPlace.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		clickPlace.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => action());
	}
	
	//--------------------------------------------------------------------------------------------НОВЫЙ ТУТОРИАЛ!------------------------------------------------------------------------------------------------\\
	//Магазин
	private IEnumerator ShopFillWait()
	{
		// Polls each frame until the shop holds at least 10 containers, logging every frame while
		// it waits. Steps call it before asking the shop for a building's container.
		while(AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainersCount() < 10)
		{
			Debug.Log("Wait");
			yield return null;
		}

		yield return null;
	}

	private IEnumerator SetCurrentStepsQuest()
	{
		// Branches on currentStep. Each branch appends the step's target to steps so that
		// steps[steps_count] refers to it, then highlights and wires that target. steps stays
		// aligned with steps_count only while each step adds exactly one entry.
		if (currentStep == TutorialSteps.SelectArsenal)
		{
			yield return StartCoroutine(ShopFillWait());
			var btn = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainer(stationGrid.GridBuilder.WindowType.Arsenal).button;
			Debug.Log(btn);
			steps.Add(btn);
			hole.SetActive(false);
			
			ShowDialogue(new List<string>{"Нажми на иконку арсенала."},1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterShopArsenal)
		{
			steps.Add(steps[0]);
			ShowDialogue(new List<string>{"Теперь построим арсенал, чтобы производить пушки! Заходи в магазин."}, 1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			ActivateButton(steps[0].gameObject);
			MoveTip(steps[0].gameObject);
		}
		else if (currentStep == TutorialSteps.BuyArsenal)
		{
			steps.Add(stationGrid.ModulePanelOpener.instance.shopButtonObj
				.GetComponent<UnityEngine.UI.Button>());
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.BuildArsenal)
		{
			steps.Add(confirmBuildButton.GetComponent<UnityEngine.UI.Button>());
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.ConfirmArsenal)
		{
			clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
			// Waits until GridBuilder reports a lastHexIndex of at least 1, then converts that
			// index with IndexToXY to find the hex.
			while (stationGrid.GridBuilder.Current.lastHexIndex < 1)
			{
				yield return null;
			}
			var targetHexId = stationGrid.GridBuilder.Current.lastHexIndex;
			var targetHex =
				stationGrid.GridBuilder.Current.FindHex(ShipGridCreator.IndexToXY(targetHexId)[0],
					ShipGridCreator.IndexToXY(targetHexId)[1]);
			
			steps.Add(targetHex.GetComponent<UnityEngine.UI.Button>());
			hole.SetActive(false);
			// The hex is highlighted only once its confirmWait is set.
			while (!targetHex.confirmWait)
			{
				yield return null;
			}
			MoveTip(steps[steps_count].gameObject);
			// MoveTip sized the hole from the hex's unscaled rect, so both pieces are multiplied
			// by the grid's x scale. For example, a 100-unit hex on a grid scaled 0.5 gets a
			// 50-unit hole.
			hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterShopShipyard)
		{
			steps.Add(steps[0]);
			ActivateButton(steps[0].gameObject);
			MoveTip(steps[0].gameObject);
		}
		else if (currentStep == TutorialSteps.SelectShipyard)
		{
			yield return StartCoroutine(ShopFillWait());
			var btn = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainer(stationGrid.GridBuilder.WindowType.Shipyard).button;
			steps.Add(btn);
			hole.SetActive(false);
			ShowDialogue(new List<string>{"Выбери верфь и нажми на ее иконку."}, 1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.BuyShipyard)
		{
			steps.Add(stationGrid.ModulePanelOpener.instance.shopButtonObj
				.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>{"Нажми на кнопку подтверждения, чтобы перейти к строительству верфи."}, 1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.BuildShipyard)
		{
			steps.Add(confirmBuildButton.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>{"Теперь нужно подтвердить постройку здания, нажми на кнопку ПОДТВЕРДИТЬ"}, 1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.ConfirmShipyard)
		{
			clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
			while (stationGrid.GridBuilder.Current.lastHexIndex < 1)
			{
				yield return null;
			}
			var targetHexId = stationGrid.GridBuilder.Current.lastHexIndex;
			var targetHex =
				stationGrid.GridBuilder.Current.FindHex(ShipGridCreator.IndexToXY(targetHexId)[0],
					ShipGridCreator.IndexToXY(targetHexId)[1]);
			
			steps.Add(targetHex.GetComponent<UnityEngine.UI.Button>());
			hole.SetActive(false);
			
			ShowDialogue(new List<string>
			{
				"Дождись окончания таймера постройки здания, а затем нажми на здание, чтобы завершить его постройку."
			}, 1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			while (!targetHex.confirmWait)
			{
				yield return null;
			}

			MoveTip(steps[steps_count].gameObject);
			hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterShopWorkroom)
		{
			steps.Add(steps[0]);
			ShowDialogue(new List<string>
			{
				"Теперь нам нужно построить мастерскую, нажми на иконку магазина, чтобы перейти к выбору зданий."
			}, 1);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			ActivateButton(steps[0].gameObject);
			MoveTip(steps[0].gameObject);
		}
		else if (currentStep == TutorialSteps.SelectWorkroom)
		{
			yield return StartCoroutine(ShopFillWait());
			var btn = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainer(stationGrid.GridBuilder.WindowType.Workroom).button;
			steps.Add(btn);
			hole.SetActive(false);
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.BuyWorkroom)
		{
			steps.Add(stationGrid.ModulePanelOpener.instance.shopButtonObj
				.GetComponent<UnityEngine.UI.Button>());
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.BuildWorkroom)
		{
			steps.Add(confirmBuildButton.GetComponent<UnityEngine.UI.Button>());
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.ConfirmWorkroom)
		{
			clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
			while (stationGrid.GridBuilder.Current.lastHexIndex < 1)
			{
				yield return null;
			}
			var targetHexId = stationGrid.GridBuilder.Current.lastHexIndex;
			var targetHex =
				stationGrid.GridBuilder.Current.FindHex(ShipGridCreator.IndexToXY(targetHexId)[0],
					ShipGridCreator.IndexToXY(targetHexId)[1]);
			
			steps.Add(targetHex.GetComponent<UnityEngine.UI.Button>());
			hole.SetActive(false);
			while (!targetHex.confirmWait)
			{
				yield return null;
			}

			MoveTip(steps[steps_count].gameObject);
			hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.BuildWorkroom)
		{
			steps.Add(confirmBuildButton.GetComponent<UnityEngine.UI.Button>());
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		//ЧАСТЬ 2
		else if (currentStep == TutorialSteps.EnterShipyard)
		{
			hole.SetActive(false);
			// Requires a Shipyard entry in ResponseRequestClass.buildings. Find returns null
			// otherwise, and reading hex would throw.
			var targetHexId = ResponseRequestClass.buildings.Find(bld => bld.type == stationGrid.GridBuilder.WindowType.Shipyard).hex;
			steps.Add(stationGrid.GridBuilder.Current.FindHex(ShipGridCreator.IndexToXY(targetHexId)[0], 
				ShipGridCreator.IndexToXY(targetHexId)[1]).GetComponent<UnityEngine.UI.Button>());
			hole.SetActive(false);
			
			ShowDialogue(new List<string>
			{
				"Джиииим! Что со станцией?! Где Верфь?! \r\n А… Она теперь с другой стороны… \r\n Так-с, за дело. Месть не будет ждать. Мне нужен корабль!"
			},0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			// Focuses the grid on the building before MoveTip reads its position.
			stationGrid.GridBuilder.Current.SetFocusToBuilding(
				steps[steps_count].GetComponent<stationGrid.HexHolder>());
			MoveTip(steps[steps_count].gameObject);
			hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.ClickEnterShipyard)
		{
			hole.SetActive(false);
			steps.Add(enterButton.GetComponent<UnityEngine.UI.Button>());
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.ProdCorp)
		{
			hole.SetActive(false);
			// Waits for the build window to exist and for it to list at least one module before
			// searching for id 4.
			while (BuildModuleWindow.instance == null)
			{
				yield return null;
			}

			while (BuildModuleWindow.instance.modulesForBuild.Count < 1)
			{
				yield return null;
			}

			steps.Add(BuildModuleWindow.instance.modulesForBuild.Find(mdl => mdl.id == 4).GetComponent<UnityEngine.UI.Button>());
			
			ShowDialogue(new List<string>{"На этот раз полетим на Fighter. Нажми на его иконку."},0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterArsenal)
		{
			hole.SetActive(false);
			yield return new WaitForSeconds(2f);
			ShowDialogue(new List<string>{"Долго ждать, давай ускорим производство корпуса за артефакты!"},0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			// One press on the boost highlight triggers boost, confirm and NextStep together.
			ConfirmNoStep();
			// Waits until the production queue is empty before pointing at the next tab.
			while (BuildModuleWindow.instance.modulesQueue.Count > 0)
			{
				yield return null;
			}
			hole.SetActive(false);
			
			steps.Add(arsenalTab.GetComponent<UnityEngine.UI.Button>());
			
			ShowDialogue(new List<string>{"Корабль без пушек - деньги на ветер! Идем в арсенал и произведем пару пушек."},0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.ProdGun)
		{
			hole.SetActive(false);
			while (BuildModuleWindow.instance == null)
			{
				yield return null;
			}

			while (BuildModuleWindow.instance.modulesForBuild.Count < 1)
			{
				yield return null;
			}
			
			steps.Add(BuildModuleWindow.instance.modulesForBuild.Find(o => o.id == 46).GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>{"Первым делом произведем лазерную турель, нажми на ее иконку. "},0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;

		}
		else if (currentStep == TutorialSteps.Confirm1)
		{
			ClickConfirm();
			yield return null;
		}
		else if (currentStep == TutorialSteps.Prod2Gun)
		{
			hole.SetActive(false);
			steps.Add(BuildModuleWindow.instance.modulesForBuild.Find(o => o.id == 49).GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Плазменная пушка, думаю, тоже не будет лишней. "
			},
			0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.ProdGun)
		{
			hole.SetActive(false);
			ClickConfirm();
			yield return null;
		}
		else if (currentStep == TutorialSteps.Confirm2)
		{
			hole.SetActive(false);
			ClickConfirm();
			yield return null;
		}
		else if (currentStep == TutorialSteps.Confirm3)
		{
			hole.SetActive(false);
			ClickConfirm();
			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterWorkroom)
		{
			hole.SetActive(false);
			yield return new WaitForSeconds(2f);
			ConfirmNoStep();
			while (BuildModuleWindow.instance.modulesQueue.Count > 0)
			{
				yield return null;
			}
			hole.SetActive(false);
			
			steps.Add(modTab.GetComponent<UnityEngine.UI.Button>());
			
			ShowDialogue(new List<string>{"Корпус корабля и пушки полететь не смогут, нужны дополнительные модули. Идем в мастерскую, я покажу, что нам потребуется. "},0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterWorkroom)
		{
			int childInd = 0;
			hole.SetActive(false);
			
			var btn = new GameObject().AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<RectTransform>()
				.GetComponent<UnityEngine.UI.Button>();;
			if (!_needConfirm)
			{
				yield return new WaitForSeconds(1f);
				var list = BuildModuleWindow.instance.modulesForBuild.OrderBy(o => o.id).ToList();
				list = list.FindAll(obj => obj.moduleType == stationGrid.GridBuilder.WindowType.Workroom);
			
				// Keeps NextStep from advancing, so this branch runs again for each module.
				// _repeatsCount selects which module it points at.
				_repeatQuest = true;
				int count = 0;
				foreach (var mdl in list)
				{
					count++;
				}

				// Counts 0 and 1 both select id 1, so that module is picked twice. The dialogue
				// and scroll run only on count 0.
				if (_repeatsCount < 2)
				{
					btn = list.Find(mdl => mdl.id == 1).GetComponent<UnityEngine.UI.Button>();

					if (_repeatsCount == 0)
					{
						steps.Add(new GameObject().AddComponent<UnityEngine.UI.Button>());
					
						ShowDialogue(new List<string>
						{
							"Нам потребуются два реактора, давай произведем их. "
						},
						0);
						while (!_dialogueSkipped)
						{
							yield return null;
						}

						childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
						prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
						Debug.Log(prodScroll.value);
						yield return new WaitForSeconds(0.5f);
					}
				}
				
				if (_repeatsCount == 2)
				{
					btn = list.Find(mdl => mdl.id == 6).GetComponent<UnityEngine.UI.Button>();
					ShowDialogue(new List<string>
						{
							"Так же нам потребуется двигатель. "
						},
						0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}
					childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
					prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
					Debug.Log(prodScroll.value);
					yield return new WaitForSeconds(0.5f);
				}
				
				if (_repeatsCount == 3)
				{
					btn = list.Find(mdl => mdl.id == 11).GetComponent<UnityEngine.UI.Button>();
					ShowDialogue(new List<string>
						{
							"Чтобы видеть противников в бою нам обязательно нужен радар. "
						},
						0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}
					childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
					prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
					Debug.Log(prodScroll.value);
					yield return new WaitForSeconds(0.5f);
				}
				
				if (_repeatsCount == 4)
				{
					btn = list.Find(mdl => mdl.id == 16).GetComponent<UnityEngine.UI.Button>();
					ShowDialogue(new List<string>
						{
							"А чтобы стрелять по модулям противника нам потребуется сканер. "
						},
						0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}
					childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
					prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
					Debug.Log(prodScroll.value);
					yield return new WaitForSeconds(0.5f);
				}
				
				if (_repeatsCount == 5)
				{
					btn = list.Find(mdl => mdl.id == 26).GetComponent<UnityEngine.UI.Button>();
					ShowDialogue(new List<string>
						{
							"В прошлый раз попадание по кораблю было весьма неприятным, не так ли? \r\n Я тоже так думаю, поэтому на этот раз мы запасемся генератором щита. "
						},
						0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}
					childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
					prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
					Debug.Log(prodScroll.value);
					yield return new WaitForSeconds(0.5f);
				}
				
				if (_repeatsCount == 6)
				{
					btn = list.Find(mdl => mdl.id == 31).GetComponent<UnityEngine.UI.Button>();
					ShowDialogue(new List<string>
						{
							"Чтобы точнее прицеливаться нам потребуется компьютер. "
						},
						0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}
					childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
					prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
					Debug.Log(prodScroll.value);
					yield return new WaitForSeconds(0.5f);
				}
				
				if (_repeatsCount == 7)
				{
					btn = list.Find(mdl => mdl.id == 36).GetComponent<UnityEngine.UI.Button>();
					ShowDialogue(new List<string>
						{
							"И, разумеется, Капитанский мостик с моим любимым креслом… \r\n Я не какая-то крыса планетарная, чтоб возле реактора сидеть"
						},
						0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}
					childInd = list.FindIndex(bt => bt.id == btn.GetComponent<ModuleForBuild>().id);
					prodScroll.value = 1f - 1f / Mathf.CeilToInt(count / 4) * Mathf.FloorToInt(childInd / 4);
					Debug.Log(prodScroll.value);
					yield return new WaitForSeconds(0.5f);
				}
				
				// After a module pick, the next run points at confButton, and that run clears the
				// flag again.
				_needConfirm = true;
				_repeatsCount++;
			}
			else
			{
				btn = confButton.GetComponent<UnityEngine.UI.Button>();

				_needConfirm = false;
			}

			MoveTip(btn.gameObject);
			ActivateButton(btn.gameObject);

			// Once _repeatsCount reaches 9, the boost-and-confirm sequence is wired and
			// _repeatQuest is cleared so NextStep can advance. The step then also advances when
			// the queue empties.
			if (_repeatsCount == 9)
			{
				ConfirmNoStep();
				clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => NextStep());
				_repeatQuest = false;
				while (BuildModuleWindow.instance.modulesQueue.Count > 0)
				{
					yield return null;
				}
				NextStep();
			}

			yield return null;
		}
		else if (currentStep == TutorialSteps.EnterHangare)
		{
			hole.SetActive(false);
			steps.Add(hangareTab.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Теперь пойдем в ангар и соберем, наконец-то, наш корабль! "
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.DragModules)
		{
			// The hole's first child is hidden during drags and shown again before a click target.
			hole.transform.GetChild(0).gameObject.SetActive(false);
			
			hole.SetActive(false);
			// After SkipSteps, the player has not opened the hangar. The branch waits for the
			// Hangare hex and the enter button to become active and presses both itself.
			if (_skipped)
			{
				while (!stationGrid.GridBuilder.Current.FindHex(stationGrid.GridBuilder.WindowType.Hangare).gameObject.activeInHierarchy)
				{
					yield return null;
				}
				
				stationGrid.GridBuilder.Current.FindHex(stationGrid.GridBuilder.WindowType.Hangare).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				
				while (!enterButton.transform.parent.gameObject.activeInHierarchy)
				{
					yield return null;
				}
				
				enterButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				
			}
			// Keeps this step repeating. _repeatsCount moves through the intro, the hull drag, the
			// equip window, the module drags and the assembly.
			_repeatQuest = true;
			if (_repeatsCount == 0)
			{
				_repeatsCount++;
				steps.Add(new GameObject().AddComponent<UnityEngine.UI.Button>());
				ShowDialogue(new List<string>
				{
					"В ангаре ты можешь объединять корпус и модули, чтобы собрать корабль. "
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}

				yield return new WaitForSeconds(0.5f);
			}

			if (_repeatsCount == 1)
			{
				_repeatsCount++;
				ShowDialogue(new List<string>
				{
					"Для начала выбери нужный корпус корабля"
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}


				yield return new WaitForSeconds(1f);
				while (hangareShips.transform.childCount < 1)
				{
					yield return null;
				}

				// Waits for the hangar's ship list to fill, then highlights its first entry as the
				// hull to drag.
				MoveTip(hangareShips.transform.GetChild(0).gameObject);

				ShowDialogue(new List<string>
				{
					"Затем перетащи корпус корабля на рабочее поле"
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}

				yield return new WaitForSeconds(1f);

				MoveTip(shipGrid);

				ShowDialogue(new List<string>
				{
					"Попробуй сделать это."
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}

				yield return new WaitForSeconds(1f);
				
				MoveTip(bigPanelDragShip);
				// Records the hull as dragTarget and as the proxy's draggedObj, so the drag and
				// any reset refer to the same object.
				dragTarget = hangareShips.transform.GetChild(0).gameObject;
				tutorialObj.GetComponent<DragAndDropModule>().draggedObj = hangareShips.transform.GetChild(0).gameObject;
				MoveDropZone(targetDropZone);
				MoveDragObj(hangareShips.transform.GetChild(0).gameObject);
				// This branch never finishes on its own; the coroutine waits here until it is
				// stopped from outside.
				while (true)
				{
					Debug.Log("Wait");
					yield return null;
				}
			}

			if (_repeatsCount == 2)
			{
				hole.transform.GetChild(0).gameObject.SetActive(true);
				
				_repeatsCount++;
				targetDropZone.SetActive(false);
				dropZone.SetActive(false);
				tutorialObj.SetActive(false);
				hole.SetActive(false);
				ShowDialogue(new List<string>
				{
					"Отлично! Теперь нам нужны модули. Для начала нужно открыть окно, в котором отображены все имеющиеся модули."
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}

				yield return new WaitForSeconds(1f);
				MoveTip(equipButton);
				ActivateButton(equipButton);
				while (true)
				{
					yield return null;
				}
			}

			while (!_dialogueSkipped)
			{
				yield return null;
			}
			
			hole.transform.GetChild(0).gameObject.SetActive(false);
			yield return new WaitForSeconds(1f);
			// The id is chosen with index _repeatsCount - 4. After the increment below, counts 4
			// to 13 map to the ten entries in order: count 5 picks the second 1, and count 13
			// picks 49.
			List<int> moduleIds = new List<int>() {1, 1, 6, 11, 16, 26, 31, 36, 46, 49}; //сырой список id модулей в том порядке, в котором нам нужно
			if (_repeatsCount > 2 && _repeatsCount < 13)
			{
				tutorialObj.SetActive(false);
				hole.SetActive(false);
				GameObject obj = null;
				_repeatsCount++;
				if (_repeatsCount == 4)
				{
					ShowDialogue(new List<string>
					{
						"Теперь нам нужно перетащить нужный модуль на свободную ячейку в корабле"
					}, 0);
					while (!_dialogueSkipped)
					{
						yield return null;
					}

					yield return new WaitForSeconds(1f);
				}

				while (hangareModulesList.transform.childCount < 3)
				{
					yield return null;
				}

				for (int i = 0; i < hangareModulesList.transform.childCount; i++)
				{
					// Scans the listed modules for the wanted id and yields a frame after each
					// miss. obj stays null when no child matches.
					if (hangareModulesList.transform.GetChild(i).GetComponent<stationGrid.ModuleContainerHolder>().container
					    .id == moduleIds[_repeatsCount - 4])
					{
						obj = hangareModulesList.transform.GetChild(i).gameObject;
						break;
					}
					yield return null;
				}

				// Only the first module pass points at the module and then the ship grid before
				// the drag starts.
				if (_repeatsCount == 4)
				{
					
					yield return new WaitForSeconds(0.5f);
					MoveTip(obj);
					yield return new WaitForSeconds(0.5f);
					MoveTip(shipGrid);
				}
				yield return new WaitForSeconds(0.5f);
				MoveTip(hangareWindow);
				MoveDragObj(obj);
				dragTarget = obj;
				tutorialObj.GetComponent<DragAndDropModule>().draggedObj = obj;
				MoveDropZone(targetDropZone);

				while (true)
				{
					yield return null;
				}
			}

			// Reached after the ten module drags. It shows the assemble button and clears
			// _repeatQuest, so the next press advances.
			if (_repeatsCount == 13)
			{
				hole.transform.GetChild(0).gameObject.SetActive(true);
				
				dropZone.SetActive(false);
				tutorialObj.SetActive(false);
				ShowDialogue(new List<string>
				{
					"Все модули установлены, теперь нужно собрать воедино наш корабль."
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}

				yield return new WaitForSeconds(1f);
				MoveTip(assemblyShip);
				ActivateButton(assemblyShip);
				_repeatQuest = false;
			}

			yield return null;
		}
		else if (currentStep == TutorialSteps.ExitToStation)
		{
			hole.SetActive(false);
			steps.Add(exitButton.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Отлично, корабль собран, но без экипажа он не полетит. Следующий шаг - посадить в него команду. Выходи из ангара."
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.EnterMap)
		{

			hole.SetActive(false);
			steps.Add(mapButton.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Нажми на иконку системы секторов."
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);

		}
		else if (currentStep == TutorialSteps.SelectSector)
		{
			hole.SetActive(false);
			steps.Add(sectorButton.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Наш враг находится в секторе \"МЕРКУРИЙ\", идем туда"
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);

		}
		else if (currentStep == TutorialSteps.SelectShip)
		{
			hole.SetActive(false);
			while (shipList.transform.childCount < 1)
			{
				yield return null;
			}

			steps.Add(ShipsOnSector.Current.list.transform.GetChild(0).GetComponentInChildren<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Выбери корабль, который мы собрали"
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.SendShip)
		{
			hole.SetActive(false);
			steps.Add(sendShipButton.GetComponent<UnityEngine.UI.Button>());
			ShowDialogue(new List<string>
			{
				"Теперь перейдем в меню настройки отправки корабля в сектор"
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}
			yield return new WaitForSeconds(1f);
			MoveTip(steps[steps_count].gameObject);
			ActivateButton(steps[steps_count].gameObject);
		}
		else if (currentStep == TutorialSteps.SetCrew)
		{
			hole.transform.GetChild(0).gameObject.SetActive(false);
			
			tutorialObj.SetActive(false);
			hole.SetActive(false);
			// _repeatsCount is zeroed only on the first entry, so later runs keep counting placed
			// recruits.
			if (!_repeatQuest)
			{
				_repeatQuest = true;
				_repeatsCount = 0;
			}
			while (recrootsList.transform.childCount < 2)
			{
				yield return null;
			}
			// Repeats while either of the first two recruits is still active in the list.
			while (recrootsList.transform.GetChild(0).gameObject.activeInHierarchy || recrootsList.transform.GetChild(1).gameObject.activeInHierarchy)
			{
				ShowDialogue(new List<string>
				{
					"Перетащи члена экипажа на свободное место на корабле."
				}, 0);
				while (!_dialogueSkipped)
				{
					yield return null;
				}
				yield return new WaitForSeconds(1f);

				// Targets recruit 0 while it is active, otherwise recruit 1.
				int index = recrootsList.transform.GetChild(0).gameObject.activeInHierarchy ? 0 : 1;
				yield return new WaitForSeconds(1f);
				MoveTip(recrootsList.transform.GetChild(index).gameObject);
				yield return new WaitForSeconds(1f);
				MoveTip(shipPanel);
				yield return new WaitForSeconds(1f);
				MoveTip(shipWindow);
				// The proxy drags the chosen recruit, and Move places the proxy over it.
				tutorialObj.GetComponent<DragAndDropModule>().draggedObj = recrootsList.transform.GetChild(index).gameObject;
				Move(tutorialObj, recrootsList.transform.GetChild(index).gameObject);
				_repeatsCount++;
				while (true)
				{
					yield return null;
				}
			}


			hole.transform.GetChild(0).gameObject.SetActive(true);
			
			ShowDialogue(new List<string>
			{
				"Отлично! Теперь осталось только подтвердить, что мы верно разместили экипаж."
			}, 0);
			while (!_dialogueSkipped)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
			_repeatQuest = false;
			MoveTip(confirmSetCrew);
			ActivateButton(confirmSetCrew);
			// This listener is the one place that sets _tutorial_complete, and it ends the loops
			// in TutorialCor and TutorialOld.
			clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => _tutorial_complete = true);
		}
		yield return null;
	}

	/// <summary>
	/// Highlights confButton and makes the click field invoke its onClick. It does not call
	/// NextStep itself.
	/// </summary>
	public void ClickConfirm()
	{
		MoveTip(confButton);
		ActivateButton(clickField, confButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke);
	}

	private void DeactivateMoveObj()
	{
		hole.SetActive(false);
		clickField.SetActive(false);
	}
	
	/// <summary>
	/// Points at the boost button. One press boosts, hides the hole and click field, presses
	/// confButton and calls NextStep, in that order. It does not call ActionClick, so callers wait
	/// on the module queue and not on _isActionComplete.
	/// </summary>
	public void ConfirmNoStep()
	{
		MoveTip(boostprodButton);
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => boostprodButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
		// The hole and field are hidden before confirm runs, so the confirm control is not covered
		// by the overlay.
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(DeactivateMoveObj);
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => confButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => NextStep());
	}

	/// <summary>
	/// Same sequence without NextStep. Shipyard uses it because NextStep would stop the coroutine
	/// that is still running the phase.
	/// </summary>
	public void ConfirmNoStepNoNext()
	{
		MoveTip(boostprodButton);
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => boostprodButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(DeactivateMoveObj);
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => confButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
	}

	/// <summary>
	/// Editor context-menu command named BuildSkip that restarts the current step with a clean
	/// state. It closes the dialogue, sets _skipped, and pads steps with one shared placeholder
	/// Button so that steps[steps_count] exists.
	/// </summary>
	[ContextMenu("BuildSkip")]
	public void SkipSteps()
	{
		SkipDialogue();
		_skipped = true;
		
		GameObject placeholder = new GameObject();
		placeholder.AddComponent<UnityEngine.UI.Button>();
		
		// Steps back one, so NextStep raises the count again when _repeatQuest is false. For
		// example, Shipyard (6) becomes 5, steps is padded to at least 6 entries, and NextStep
		// starts Shipyard again.
		steps_count = (int) currentStep - 1;
		while (steps.Count <= steps_count)
		{
			steps.Add(placeholder.GetComponent<UnityEngine.UI.Button>());
		}

		currentStep = (TutorialSteps) steps_count;
		stationButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		NextStep();
	}

	/// <summary>
	/// Switches raycast targeting on or off for the proxy, the click-field text, the hole and the
	/// black screen together. While it is off, pointer events pass through to the elements beneath.
	/// </summary>
	public void SetActiveOnDrag(bool enable)
	{
		tutorialObj.GetComponent<Image>().raycastTarget = enable;
		clickField.GetComponent<Text>().raycastTarget = enable;
		hole.GetComponent<Image>().raycastTarget = enable;
		blackScreen.GetComponent<Image>().raycastTarget = enable;
	}

	/// <summary>
	/// Same as SetActiveOnDrag, but for the dragged recruit in place of the module proxy.
	/// </summary>
	public void SetActiveOnRecDrag(bool enable)
	{
		draggedRecroot.GetComponent<Image>().raycastTarget = enable;
		clickField.GetComponent<Text>().raycastTarget = enable;
		hole.GetComponent<Image>().raycastTarget = enable;
		blackScreen.GetComponent<Image>().raycastTarget = enable;
	}

	/// <summary>
	/// Callback for most click-field wirings. It hides the pointer and tip, clears the click-field
	/// listeners and raises _isActionComplete for the waiting step.
	/// </summary>
	public void ActionClick()
	{
		pointer.gameObject.SetActive(false);
		clickField.GetComponent<Button>().onClick.RemoveAllListeners();
		tipObject.SetActive(false);
		_isActionComplete = true;
	}

	/// <summary>
	/// First step of the FirstMeta phase. After a dialogue, it guides the player through the map,
	/// the sector, returning the ship found in that sector, closing the assemble-ships view and the
	/// map again. It then returns to the station and guides them to the Arsenal hex and its enter
	/// button.
	/// </summary>
	public IEnumerator EnterArsenal()
	{
		ShowDialogue(new List<string>
		{
			DontDestroy.localization["359"][DBParser.lang],
		});
		while (!_dialogueSkipped)
		{
			yield return null;
		}

		_isActionComplete = false;
		InitTip(DontDestroy.localization["403"][DBParser.lang]);
		MoveTip(mapButton);
		// Each target follows the same pattern: clear the flag, set the tip, call MoveTip, wire
		// the field with ActionClick, and poll the flag each frame.
		ActivateButton(clickField, mapButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		yield return new WaitForSeconds(0.5f);

		// Scrolls the sector list to the top before pointing at sectorButton.
		sectorsScroll.value = 1f;
		yield return new WaitForSeconds(1f);
		InitTip(DontDestroy.localization["404"][DBParser.lang]);
		MoveTip(sectorButton);
		ActivateButton(clickField, sectorButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		// The highlight is hidden while waiting for the sector's ship list to get its first entry.
		hole.SetActive(false);
		clickField.SetActive(false);
		
		while (shipsInSector.transform.childCount < 1)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);
		InitTip(DontDestroy.localization["405"][DBParser.lang]);
		MoveTip(shipsInSector.transform.GetChild(0).GetComponent<ShipInSectorButtons>().returnShip.gameObject);
		ActivateButton(clickField, shipsInSector.transform.GetChild(0).GetComponent<ShipInSectorButtons>().returnShip.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		InitTip(DontDestroy.localization["460"][DBParser.lang]);
		MoveTip(closeAssembleShipsButton);
		ActivateButton(clickField, closeAssembleShipsButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;
		InitTip(DontDestroy.localization["418"][DBParser.lang]);
		MoveTip(mapButton);
		ActivateButton(clickField, mapButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		
		_isActionComplete = false;
		
		// Simulates a station-button press to leave the map before the arsenal part.
		stationButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		hole.SetActive(false);
		ShowDialogue(new List<string>
		{
			DontDestroy.localization["360"][DBParser.lang],
			DontDestroy.localization["361"][DBParser.lang],
		}, 1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}

		// Requires an Arsenal entry in ResponseRequestClass.buildings, whose hex index is
		// converted to grid coordinates.
		var targetHexId = ResponseRequestClass.buildings.Find(bld => bld.type == stationGrid.GridBuilder.WindowType.Arsenal).hex;
		var targetHex =
			stationGrid.GridBuilder.Current.FindHex(ShipGridCreator.IndexToXY(targetHexId)[0],
				ShipGridCreator.IndexToXY(targetHexId)[1]);
		InitTip(DontDestroy.localization["407"][DBParser.lang]);
		MoveTip(targetHex.gameObject);
		// Scales the hole and click field by the grid scale, because MoveTip used the hex's
		// unscaled size.
		hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
		clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
		ActivateButton(clickField, targetHex.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		hole.SetActive(false);
		InitTip(DontDestroy.localization["408"][DBParser.lang]);
		MoveTip(enterButton.gameObject);
		// The last press calls NextStep directly instead of ActionClick, so entering moves the
		// tutorial on to ProdArsenal.
		ActivateButton(clickField, enterButton.gameObject, NextStep);
		
		yield return null;
	}

	/// <summary>
	/// Waits for the build window to list module 46 of Arsenal type and hides every other entry so
	/// only that one can be chosen. It then guides the choice and the confirm, and points at boost
	/// once the queue holds the item. If the queue is still non-empty afterwards, it points at
	/// confirm again, and it calls NextStep once the queue is empty.
	/// </summary>
	public IEnumerator BuildModules()
	{
		_isActionComplete = false;
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		hole.SetActive(false);
		
		while (BuildModuleWindow.instance == null)
		{
			yield return null;
		}
		// The window may not exist yet or may still be filling, so both conditions are polled.
		while (!BuildModuleWindow.instance.modulesForBuild.Exists(o => o.id == 46 && o.moduleType == stationGrid.GridBuilder.WindowType.Arsenal))
		{
			yield return null;
		}
		
		var moduleForBuild = BuildModuleWindow.instance.modulesForBuild.Find(o => o.id == 46 && o.moduleType == stationGrid.GridBuilder.WindowType.Arsenal);

		// Hides all entries; only the chosen module is shown again after the dialogue.
		for (int i = 0; i < BuildModuleWindow.instance.modulesForBuild.Count; i++)
		{
			BuildModuleWindow.instance.modulesForBuild[i].gameObject.SetActive(false);
		}

		ShowDialogue(new List<string>
		{
			DontDestroy.localization["362"][DBParser.lang]
		}, 1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}

		moduleForBuild.gameObject.SetActive(true);
		InitTip(DontDestroy.localization["409"][DBParser.lang]);
		MoveTip(moduleForBuild.gameObject);
		ActivateButton(clickField, moduleForBuild.gameObject, ActionClick);
		
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		
		InitTip(DontDestroy.localization["458"][DBParser.lang]);
		MoveTip(confButton);
		ActivateButton(clickField, confButton, ActionClick);
		
		while (!_isActionComplete)
		{
			yield return null;
		}

		hole.SetActive(false);
		clickField.SetActive(false);

		// Waits for the confirmed item to appear in the production queue before pointing at boost.
		while (BuildModuleWindow.instance.modulesQueue.Count < 1)
		{
			yield return null;
		}
		_isActionComplete = false;
		InitTip(DontDestroy.localization["450"][DBParser.lang]);
		MoveTip(boostprodButton);
		ActivateButton(clickField, boostprodButton, ActionClick);
		
		// Ends on either the boost press or the queue emptying on its own.
		while (!_isActionComplete && BuildModuleWindow.instance.modulesQueue.Count > 0)
		{
			yield return null;
		}
		
		hole.SetActive(false);
		clickField.SetActive(false);
		_isActionComplete = false;
		
		// Only runs if the boost press left items in the queue: the player is pointed at confirm
		// and the code waits for the queue to empty.
		if (BuildModuleWindow.instance.modulesQueue.Count > 0)
		{
			InitTip(DontDestroy.localization["467"][DBParser.lang]);
			MoveTip(confButton);
			ActivateButton(clickField, confButton, ActionClick);
			while (!_isActionComplete && BuildModuleWindow.instance.modulesQueue.Count > 0)
			{
				yield return null;
			}
			
			WindowController.instance.confirmWindow.SetActive(false);
		
			hole.SetActive(false);
			clickField.SetActive(false);
			while (BuildModuleWindow.instance.modulesQueue.Count > 0)
			{
				yield return null;
			}
		}
		

		NextStep();
	}

	/// <summary>
	/// Same pattern as BuildModules, for module 16 of Workroom type: open the workroom tab, pick
	/// the module, confirm, then boost through ConfirmNoStep.
	/// </summary>
	public IEnumerator Workroom()
	{
		_isActionComplete = false;
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		hole.SetActive(false);
		InitTip(DontDestroy.localization["411"][DBParser.lang]);
		MoveTip(modTab);
		ActivateButton(clickField, modTab, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		while (!BuildModuleWindow.instance.modulesForBuild.Exists(o => o.id == 16 && o.moduleType == stationGrid.GridBuilder.WindowType.Workroom))
		{
			yield return null;
		}
		
		var moduleForBuild = BuildModuleWindow.instance.modulesForBuild.Find(o => o.id == 16 && o.moduleType == stationGrid.GridBuilder.WindowType.Workroom);

		for (int i = 0; i < BuildModuleWindow.instance.modulesForBuild.Count; i++)
		{
			BuildModuleWindow.instance.modulesForBuild[i].gameObject.SetActive(false);
		}

		moduleForBuild.gameObject.SetActive(true);

		InitTip(DontDestroy.localization["412"][DBParser.lang]);
		MoveTip(moduleForBuild.gameObject);
		ActivateButton(clickField, moduleForBuild.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		InitTip(DontDestroy.localization["458"][DBParser.lang]);
		MoveTip(confButton);
		ActivateButton(clickField, confButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		hole.SetActive(false);
		clickField.SetActive(false);
		while (BuildModuleWindow.instance.modulesQueue.Count < 1)
		{
			yield return null;
		}

		// The hangar step installs these in order: the arsenal module built in BuildModules and
		// the workroom module built here.
		_modulesForInstall = new int[] {46, 16};
		_isActionComplete = false;
		InitTip(DontDestroy.localization["410"][DBParser.lang]);
		MoveTip(boostprodButton);
		// ConfirmNoStep's listener calls NextStep on the press, which starts the next step
		// coroutine.
		ConfirmNoStep();
		
		while (BuildModuleWindow.instance.modulesQueue.Count > 0)
		{
			yield return null;
		}

		WindowController.instance.confirmWindow.SetActive(false);

		hole.SetActive(false);
		clickField.SetActive(false);
		
		NextStep();
		yield return null;
	}
	
	/// <summary>
	/// Opens the hangar, waits for a non-empty ship and opens it, then opens the equipment list. It
	/// then has the player drag each id in _modulesForInstall onto an empty grid cell, assembles
	/// the ship, waits for the build to finish, exits, and hands off to SendShipWithoutCrew.
	/// </summary>
	public IEnumerator Hangare()
	{
		hole.SetActive(false);
		clickField.SetActive(false);
		
		ShowDialogue(new List<string>
		{
			DontDestroy.localization["364"][DBParser.lang]
		}, 1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}

		InitTip(DontDestroy.localization["414"][DBParser.lang]);
		MoveTip(hangareTab);
		ActivateButton(clickField, hangareTab, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		// Waits until at least one ship is not empty before opening ship 0.
		while (AutoSingletonBehaviour<ShipGridCreator>.Current.ships.FindAll(s => !s.isEmpty).Count <= 0)
		{
			yield return null;
		}
		
		AutoSingletonBehaviour<ShipGridCreator>.Current.OpenShip(0, false);

		InitTip(DontDestroy.localization["461"][DBParser.lang]);
		MoveTip(equipButton);
		ActivateButton(clickField, equipButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		pointer.gameObject.SetActive(false);

		yield return new WaitForSeconds(1f);
		while (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModulesHangare().Count < 2)
		{
			yield return null;
		}

		GameObject obj;
		int i = 0;
		
		InitTip(DontDestroy.localization["415"][DBParser.lang]);
		clickField.GetComponent<Button>().onClick.RemoveAllListeners();
		// Highlights the whole hangar window with neither pointer nor click field, so the player
		// interacts with the real drag controls.
		MoveTip(hangareWindow,false,false);
		
		// For each id, the loop puts the proxy over the module's entry and aims the drop zone. It
		// animates the pointer from the entry to the first empty grid cell until _isActionComplete
		// is raised.
		while (i < _modulesForInstall.Length)
		{
			// Each id must already be among the hangar modules; Find returns null otherwise, and
			// reading gameObject would throw.
			obj = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModulesHangare().Find(o => o.container.id == _modulesForInstall[i]).gameObject;
			
			MoveDragObj(obj);
			dragTarget = obj;

			tutorialObj.GetComponent<DragAndDropModule>().draggedObj = obj;
			MoveDropZone(targetDropZone);
			ResetDragObj();

			while (AutoSingletonBehaviour<ShipGridCreator>.Current.GetGrid == null)
			{
				yield return null;
			}
			if (pointerAnimation != null)
			{
				StopCoroutine(pointerAnimation);
			}

			// The grid must contain an empty cell here, since Find returns null when every cell is
			// filled.
			pointerAnimation = StartCoroutine(PointerAnimation(pointer, obj.GetComponent<RectTransform>(),
				AutoSingletonBehaviour<ShipGridCreator>.Current.GetGrid.Find(o => o.isEmpty).GetComponent<RectTransform>(), pointerSpeed));
			while (!_isActionComplete)
			{
				yield return null;
			}

			_isActionComplete = false;
			pointer.gameObject.SetActive(false);
			StopCoroutine(pointerAnimation);
			i++;
			yield return null;
		}

		pointerAnimation = null;
		hole.SetActive(false);
		dropZone.SetActive(false);
		tutorialObj.SetActive(false);
		
		_isActionComplete = false;
		InitTip(DontDestroy.localization["416"][DBParser.lang]);
		MoveTip(assemblyShip);
		ActivateButton(clickField, assemblyShip, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		hole.SetActive(false);
		clickField.SetActive(false);
		
		// Waits for buildCount to rise to at least 1 and then fall back to 0 before pointing at
		// the exit.
		while (AutoSingletonBehaviour<ShipGridCreator>.Current.buildCount < 1)
		{
			yield return null;
		}
		while (AutoSingletonBehaviour<ShipGridCreator>.Current.buildCount > 0)
		{
			yield return null;
		}
		
		InitTip(DontDestroy.localization["418"][DBParser.lang]);
		MoveTip(exitButton);
		ActivateButton(clickField, exitButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		// Runs as a separate coroutine that cor does not track, so StartTutorialPhase does not
		// stop it.
		StartCoroutine(SendShipWithoutCrew());
		yield return null;
	}
	
	/// <summary>
	/// After a dialogue, it guides the player to buy and place an Academy. It points at the build
	/// boost and the hex confirmation, enters the building, picks a recruit whose recClass is
	/// "gunner", confirms, exits and calls NextStep.
	/// </summary>
	public IEnumerator BuildAcademy()
	{
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		hole.SetActive(false);
		ShowDialogue(new List<string>
		{
			"Капитан, наш радист покинул станцию, сказав, что не хочет погибнуть от рук пиратов, нам нужно срочно пополнить наши ряды!",
			"Надеюсь, это не будет проблемой, Джим",
			"Эмм...*Кашель* Конечно!",
		},1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}
		
		steps.Add(steps[0]);
		ActivateButton(clickField, steps[0].gameObject, ActionClick);
		MoveTip(steps[0].gameObject);
		
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		yield return StartCoroutine(ShopFillWait());
		// The Academy's shop button, found after the shop has filled. The scroll below brings its
		// row into view.
		UnityEngine.UI.Button btn = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainer(stationGrid.GridBuilder.WindowType.Academy).button;
		List<stationGrid.ModuleContainerHolder> items = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainers(stationGrid.GridBuilder.WindowType.shopStationProgress);

		foreach (var item in items)
		{
			Debug.Log(item.buildingType.ToString());
		}
		// Computes the scroll for 4 items per row from the shopStationProgress list. For example,
		// the Academy at index 6 of 8 items gives 1 - 1/2 * 1 = 0.5.
		shopScroll.value = GetScrollValueForItem<stationGrid.ModuleContainerHolder>(items, 4, o => o.buildingType == stationGrid.GridBuilder.WindowType.Academy);
		
		hole.SetActive(false);
		
		yield return new WaitForSeconds(0.5f);
		MoveTip(btn.gameObject);
		ActivateButton(clickField, btn.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		btn = stationGrid.ModulePanelOpener.instance.shopButtonObj.GetComponent<UnityEngine.UI.Button>();
		MoveTip(btn.gameObject);
		ActivateButton(clickField, btn.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;
		MoveTip(confirmBuildButton);
		ActivateButton(clickField, confirmBuildButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;
		
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		while (stationGrid.GridBuilder.Current.lastHexIndex < 1)
		{
			yield return null;
		}
		
		var targetHexId = stationGrid.GridBuilder.Current.lastHexIndex;
		var targetHex = stationGrid.GridBuilder.Current.FindHex(ShipGridCreator.IndexToXY(targetHexId)[0],
				ShipGridCreator.IndexToXY(targetHexId)[1]);
		hole.SetActive(false);
		// Waits until the placed hex is no longer empty before offering the build boost.
		while (targetHex.IsEmpty)
		{
			yield return null;
		}
		MoveTip(boostBuildButton);
		ActivateButton(clickField, boostBuildButton, ActionClick);
		// Stops waiting when the hex asks for confirmation, when it stops updating, or when boost
		// is pressed. Only the confirmWait case adds a click on the hex.
		while (!targetHex.confirmWait && targetHex.update && !_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();

		// If the hex needs confirmation, the player is pointed at the hex itself, scaled to the
		// grid.
		if (targetHex.confirmWait)
		{
			MoveTip(targetHex.gameObject);

			hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			ActivateButton(clickField, targetHex.gameObject, ActionClick);
			while (!_isActionComplete)
			{
				yield return null;
			}
			_isActionComplete = false;
		}
		
		MoveTip(enterButton);
		ActivateButton(clickField, enterButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;

		// Waits for the academy's list to contain a "gunner" recruit, then points at that
		// recruit's button.
		while (!AcademyManager.instance.recroots.Exists(rc => rc.recClass == "gunner"))
		{
			yield return null;
		}
		
		btn = AcademyManager.instance.recroots.Find(rc => rc.recClass == "gunner").GetComponentInChildren<UnityEngine.UI.Button>();
		MoveTip(btn.gameObject);
		ActivateButton(clickField, btn.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		MoveTip(confButton);
		ActivateButton(clickField, confButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		MoveTip(exitButton);
		ActivateButton(clickField, exitButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		hole.SetActive(false);
		clickField.SetActive(false);
		NextStep();
		yield return null;
	}

	/// <summary>
	/// Guides the player through the map, the sector, the first ship and the send button, then
	/// confirms the crew screen without placing crew. It waits for ship 0 to report status "ready"
	/// and for a ship in the sector, points at that ship's battle button, and finishes the phase.
	/// </summary>
	public IEnumerator SendShipWithoutCrew()
	{
		InitTip(DontDestroy.localization["419"][DBParser.lang]);
		MoveTip(mapButton);
		ActivateButton(clickField, mapButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		yield return new WaitForSeconds(0.5f);

		sectorsScroll.value = 1f;
		yield return new WaitForSeconds(1f);
		InitTip(DontDestroy.localization["420"][DBParser.lang]);
		MoveTip(sectorButton);
		ActivateButton(clickField, sectorButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		
		hole.SetActive(false);
		clickField.SetActive(false);
		
		while (shipList.transform.childCount < 1)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);
		InitTip(DontDestroy.localization["463"][DBParser.lang]);
		MoveTip(ShipsOnSector.Current.list.transform.GetChild(0).gameObject);
		// MoveTip highlights the list entry, but the press is forwarded to the object of its first
		// child Image, which must also carry a Button.
		ActivateButton(clickField, ShipsOnSector.Current.list.transform.GetChild(0).GetComponentInChildren<UnityEngine.UI.Image>().gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		
		InitTip(DontDestroy.localization["464"][DBParser.lang]);
		MoveTip(sendShipButton);
		ActivateButton(clickField, sendShipButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		_isActionComplete = false;
		
		InitTip(DontDestroy.localization["465"][DBParser.lang]);
		MoveTip(confirmSetCrew);
		ActivateButton(clickField, confirmSetCrew, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;

		hole.SetActive(false);
		clickField.SetActive(false);

		yield return new WaitForSeconds(1f);
		// Requires at least one ship in ShipPointers.getShips; the status string is compared
		// exactly with "ready".
		while (AutoSingletonBehaviour<ShipPointers>.Current.getShips[0].status != "ready")
		{
			yield return null;
		}
		while (shipsInSector.transform.childCount < 1)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);
		InitTip(DontDestroy.localization["423"][DBParser.lang]);
		MoveTip(shipsInSector.transform.GetChild(0).GetComponent<ShipInSectorButtons>().battleShip.gameObject);
		ActivateButton(clickField, shipsInSector.transform.GetChild(0).GetComponent<ShipInSectorButtons>().battleShip.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;

		hole.SetActive(false);
		clickField.SetActive(false);
		// CompletePhase posts the completion and moves to the matchmaking flow.
		StartCoroutine(CompletePhase());
	}

	/// <summary>
	/// Guides the player through the map, the sector, the first ship and the send button. It then
	/// loops the drag of the first recruit into the second crew slot until that recruit is no
	/// longer active, confirms the crew and finishes the phase.
	/// </summary>
	public IEnumerator SolarSystem()
	{
		MoveTip(mapButton);
		ActivateButton(clickField, mapButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		yield return new WaitForSeconds(0.5f);

		MoveTip(sectorButton);
		ActivateButton(clickField, sectorButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		hole.SetActive(false);
		clickField.SetActive(false);

		while (shipList.transform.childCount < 1)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);
		MoveTip(ShipsOnSector.Current.list.transform.GetChild(0).gameObject);
		ActivateButton(clickField, ShipsOnSector.Current.list.transform.GetChild(0).GetComponentInChildren<UnityEngine.UI.Image>().gameObject,ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		MoveTip(sendShipButton);
		ActivateButton(clickField, sendShipButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		// Highlights the ship window without a pointer, and the click field is hidden so the drag
		// itself can be made.
		MoveTip(shipWindow, false);
		clickField.SetActive(false);
		
		while (recrootsList.transform.childCount < 1)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);
		// Setting the flag to true makes the first loop pass arm the drag at once. Later passes
		// arm it again after each time the flag is raised, for as long as the first recruit stays
		// active.
		_isActionComplete = true;
		while (recrootsList.transform.GetChild(0).gameObject.activeInHierarchy)
		{
			if (_isActionComplete)
			{
				var obj = recrootsList.transform.GetChild(0).gameObject;
				if (pointerAnimation != null)
				{
					StopCoroutine(pointerAnimation);
				}

				_isActionComplete = false;

				// The drop zone and pointer target are the second child of shipPlaces.
				MoveDropZone(shipPlaces.transform.GetChild(1).gameObject);
				tutorialObj.GetComponent<DragAndDropModule>().draggedObj = obj;
				pointerAnimation = StartCoroutine(PointerAnimation(pointer, obj.GetComponent<RectTransform>(),
					shipPlaces.transform.GetChild(1).GetComponent<RectTransform>(), pointerSpeed));

				Move(tutorialObj, obj.gameObject);
				yield return null;
			}

			yield return null;
		}

		if (pointerAnimation != null)
		{
			StopCoroutine(pointerAnimation);
		}
		_isActionComplete = false;
		MoveTip(confirmSetCrew);
		ActivateButton(clickField, confirmSetCrew, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		hole.SetActive(false);
		clickField.SetActive(false);
		StartCoroutine(CompletePhase());
		yield return null;
	}

	/// <summary>
	/// Second-phase flow. The player buys and places a Shipyard, boosts and confirms its
	/// construction, enters it and builds module 4, and boosts the queue. They then drag the first
	/// hangar hull onto shipGrid, install eight module ids in order and assemble the ship. A final
	/// dialogue follows, and the tutorial is completed.
	/// </summary>
	private IEnumerator Shipyard()
	{
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		hole.SetActive(false);
		
		ShowDialogue(new List<string>
		{
			DontDestroy.localization["382"][DBParser.lang],
			DontDestroy.localization["383"][DBParser.lang],
			DontDestroy.localization["384"][DBParser.lang],
		},0);
		while (!_dialogueSkipped)
		{
			yield return null;
		}
		
		steps.Add(steps[0]);
		InitTip(DontDestroy.localization["442"][DBParser.lang]);
		ActivateButton(clickField, steps[0].gameObject, ActionClick);
		MoveTip(steps[0].gameObject);
		
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		yield return StartCoroutine(ShopFillWait());
		
		UnityEngine.UI.Button btn = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainer(stationGrid.GridBuilder.WindowType.Shipyard).button;
		List<stationGrid.ModuleContainerHolder> items = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetShopContainers(stationGrid.GridBuilder.WindowType.shopStationProgress);
		hole.SetActive(false);
		yield return new WaitForSeconds(1.5f);
		InitTip(DontDestroy.localization["443"][DBParser.lang]);
		MoveTip(btn.gameObject);
		ActivateButton(clickField, btn.gameObject, ActionClick);

		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		btn = stationGrid.ModulePanelOpener.instance.shopButtonObj.GetComponent<UnityEngine.UI.Button>();
		InitTip(DontDestroy.localization["444"][DBParser.lang]);
		MoveTip(btn.gameObject);
		ActivateButton(clickField, btn.gameObject, ActionClick);

		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;

		InitTip(DontDestroy.localization["445"][DBParser.lang]);
		MoveTip(confirmBuildButton);
		ActivateButton(clickField, confirmBuildButton, ActionClick);
		
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;
		
		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		while (stationGrid.GridBuilder.Current.lastHexIndex < 1)
		{
			yield return null;
		}

		var targetHexId = stationGrid.GridBuilder.Current.lastHexIndex;
		var targetHex = stationGrid.GridBuilder.Current.FindHex(
			ShipGridCreator.IndexToXY(targetHexId)[0],
			ShipGridCreator.IndexToXY(targetHexId)[1]);
		hole.SetActive(false);
		while (targetHex.IsEmpty)
		{
			yield return null;
		}

		InitTip(DontDestroy.localization["446"][DBParser.lang]);
		MoveTip(boostBuildButton);
		ActivateButton(clickField, boostBuildButton, ActionClick);
		
		// Same exit conditions as in BuildAcademy: confirmation requested, updating stopped, or
		// boost pressed.
		while (!targetHex.confirmWait && targetHex.update && !_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;

		clickField.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();

		if (targetHex.confirmWait)
		{
			InitTip(DontDestroy.localization["466"][DBParser.lang]);
			MoveTip(targetHex.gameObject);

			hole.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			clickField.GetComponent<RectTransform>().sizeDelta *= grid.transform.localScale.x;
			ActivateButton(clickField, targetHex.gameObject, ActionClick);
			while (!_isActionComplete)
			{
				yield return null;
			}

			_isActionComplete = false;
		}

		InitTip(DontDestroy.localization["448"][DBParser.lang]);
		MoveTip(enterButton);
		ActivateButton(clickField, enterButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		// Waits for module 4 of Shipyard type to appear in the build window.
		while (!BuildModuleWindow.instance.modulesForBuild.Exists(o => o.id == 4 && o.moduleType == stationGrid.GridBuilder.WindowType.Shipyard))
		{
			yield return null;
		}

		var moduleForBuild = BuildModuleWindow.instance.modulesForBuild.Find(o => o.id == 4 && o.moduleType == stationGrid.GridBuilder.WindowType.Shipyard );

		yield return null;

		InitTip(DontDestroy.localization["449"][DBParser.lang]);
		MoveTip(moduleForBuild.gameObject);
		ActivateButton(clickField, moduleForBuild.gameObject, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		InitTip(DontDestroy.localization["462"][DBParser.lang]);
		MoveTip(confButton);
		ActivateButton(clickField, confButton, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		
		hole.SetActive(false);
		clickField.SetActive(false);
		while (BuildModuleWindow.instance.modulesQueue.Count < 1)
		{
			yield return null;
		}

		// The eight ids the later drag loop installs in this order.
		_modulesForInstall = new[]{1, 6, 11, 16, 26, 36, 46, 49};
		_isActionComplete = false;
		InitTip(DontDestroy.localization["450"][DBParser.lang]);
		MoveTip(boostprodButton);
		clickField.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
		// The NoNext variant is used because NextStep would stop this coroutine, which still has
		// the hangar part to run.
		ConfirmNoStepNoNext();

		
		while (BuildModuleWindow.instance.modulesQueue.Count > 0)
		{
			yield return null;
		}
		tipObject.SetActive(false);
		WindowController.instance.confirmWindow.SetActive(false);
		
		hole.SetActive(false);
		clickField.SetActive(false);
		
		ShowDialogue(new List<string>
		{
			DontDestroy.localization["387"][DBParser.lang],
		},0);
		while (!_dialogueSkipped)
		{
			yield return null;
		}

		InitTip(DontDestroy.localization["451"][DBParser.lang]);
		MoveTip(hangareTab);
		ActivateButton(clickField, hangareTab, ActionClick);

		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;
		
		// Waits for the hangar's ship list; its first entry is the hull the player drags onto
		// shipGrid.
		while (hangareShips.transform.childCount < 1)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(1f);
		var obj = hangareShips.transform.GetChild(0).gameObject;
		MoveTip(hangareWindow,false);
		MoveDragObj(obj);
		dragTarget = obj;

		tutorialObj.GetComponent<DragAndDropModule>().draggedObj = obj;
		MoveDropZone(targetDropZone);
		ResetDragObj();
		
		if (pointerAnimation != null)
		{
			StopCoroutine(pointerAnimation);
		}

		// Animates the pointer from the hull to the ship grid until the drop raises
		// _isActionComplete.
		pointerAnimation = StartCoroutine(PointerAnimation(pointer, obj.GetComponent<RectTransform>(),
			shipGrid.GetComponent<RectTransform>(), pointerSpeed));
		while (!_isActionComplete)
		{
			yield return null;
		}

		_isActionComplete = false;
		pointer.gameObject.SetActive(false);
		StopCoroutine(pointerAnimation);
		yield return null;

		yield return new WaitForSeconds(1f);
		while (AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModulesHangare().Count < 2)
		{
			yield return null;
		}

		int i = 0;

		InitTip(DontDestroy.localization["415"][DBParser.lang]);
		MoveTip( hangareWindow,false);

		while (i < _modulesForInstall.Length)
		{
			obj = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModulesHangare()
				.Find(o => o.container.id == _modulesForInstall[i])?.gameObject;
			while (obj == null)
			{
				obj = AutoSingletonBehaviour<stationGrid.ContainerGenerator>.Current.GetModulesHangare()
					.Find(o => o.container.id == _modulesForInstall[i])?.gameObject;
				yield return null;
			}

			
			MoveDragObj(obj);
			dragTarget = obj;

			tutorialObj.GetComponent<DragAndDropModule>().draggedObj = obj;
			MoveDropZone(targetDropZone);
			ResetDragObj();

			while (AutoSingletonBehaviour<ShipGridCreator>.Current.GetGrid == null)
			{
				yield return null;
			}

			pointerAnimation = StartCoroutine(PointerAnimation(pointer, obj.GetComponent<RectTransform>(),
				AutoSingletonBehaviour<ShipGridCreator>.Current.GetGrid.Find(o => o.isEmpty).GetComponent<RectTransform>(), pointerSpeed));
			while (!_isActionComplete)
			{
				yield return null;
			}

			_isActionComplete = false;
			pointer.gameObject.SetActive(false);
			StopCoroutine(pointerAnimation);
			i++;
			yield return null;
		}

		hole.SetActive(false);
		dropZone.SetActive(false);
		tutorialObj.SetActive(false);

		_isActionComplete = false;
		
		InitTip(DontDestroy.localization["455"][DBParser.lang]);
		MoveTip(assemblyShip);
		ActivateButton(clickField, assemblyShip, ActionClick);
		while (!_isActionComplete)
		{
			yield return null;
		}
		
		_isActionComplete = false;
		
		hole.SetActive(false);
		clickField.SetActive(false);
		
		while (AutoSingletonBehaviour<ShipGridCreator>.Current.buildCount < 1)
		{
			yield return null;
		}
		while (AutoSingletonBehaviour<ShipGridCreator>.Current.buildCount > 0)
		{
			yield return null;
		}
		
		ShowDialogue(new List<string>
		{
			DontDestroy.localization["388"][DBParser.lang],
			DontDestroy.localization["389"][DBParser.lang],
		},1);
		while (!_dialogueSkipped)
		{
			yield return null;
		}

		// CompleteTutorial is started, not awaited, so the phase is set to Complete at once,
		// before the request returns. CompleteTutorial sets it again when it finishes.
		StartCoroutine(CompleteTutorial());
		Globals.currentPhase = Globals.TutorialPhase.Complete;
		
		yield return null;
	}

	/// <summary>
	/// Runs forever. It places the pointer at first_place and slides it toward second_place by
	/// fixedDeltaTime * pointer_speed world units per frame until it is within 0.1, then jumps back
	/// and repeats. Example: 0.02 * 5 gives 0.1 per frame, so a 100-unit gap takes 1000 frames.
	/// Callers end it with StopCoroutine.
	/// </summary>
	public static IEnumerator PointerAnimation(RectTransform pointer, RectTransform first_place, RectTransform second_place, float pointer_speed)
	{
		var new_x = first_place.rect.x;
		var new_y = first_place.rect.y;
		float new_width = first_place.rect.width;
		float new_height = first_place.rect.height;

		pointer.rect.Set(new_x, new_y, new_width, new_height);
		pointer.localScale = Vector3.one;
		pointer.GetComponent<RectTransform>().SetPositionAndRotation(first_place.position, Quaternion.identity);
		pointer.gameObject.SetActive(true);

		while (true)
		{
			while (Vector2.Distance(pointer.position, second_place.position) > 0.1f)
			{
				// MoveTowards never overshoots the target, so the 0.1 threshold is always reached.
				pointer.position = Vector2.MoveTowards(pointer.position, second_place.position, Time.fixedDeltaTime * pointer_speed);
				yield return null;
			}

			// Jumps back to the start so the drag gesture repeats.
			pointer.rect.Set(new_x, new_y, new_width, new_height);
			pointer.GetComponent<RectTransform>().SetPositionAndRotation(first_place.position, Quaternion.identity);
			
			yield return null;
		}
	}
	
	//Сеть
	private void ConnectToServer()
	{
		// The matchmaking client is created only once and kept in StationManager.mmClient across
		// calls. A later call reuses it without reconnecting.
		if (StationManager.mmClient == null)
		{
			// Takes the first resolved address of CHAT_URL that is IPv4 or IPv6. At least one such
			// address is required, and the client connects to it on port 4001.
			var ipInfo = Dns.GetHostAddresses(StationManager.CHAT_URL).ToList()
				.Find(s => s.AddressFamily == AddressFamily.InterNetwork || s.AddressFamily == AddressFamily.InterNetworkV6);
			StationManager.mmClient = new MMClient(Tokenizer.GetMd5Hash(), ipInfo.AddressFamily);
			StationManager.mmClient.Connect(ipInfo, 4001);
		}

		// Plain assignment replaces any earlier handler, so only this instance's MatchFound runs.
		StationManager.mmClient.OnMatchFound = MatchFound;
		
		StationManager.mmClient.CreateTutorial((int) Globals.currentPhase);
		// The client's Tick is driven from Wait once a second, and MatchFound stops that loop
		// through this handle.
		_waitCoroutine = StartCoroutine(Wait());
	}

	/// <summary>
	/// Stores the room token, host, port, sector 1 and the session token in Globals, then loads the
	/// scene with build index 2 asynchronously.
	/// </summary>
	private void MatchFound(MMClient.MatchInfo info)
	{
		StopCoroutine(_waitCoroutine);
		// Splits info.Address at ':' into host and port, so "host:5000" gives "host" and "5000".
		// An address without a colon makes ipInfo[1] throw.
		var ipInfo = info.Address.Split(':');
		Globals.room_token = info.Token;
		Globals.ip = ipInfo[0];
		Globals.port = ipInfo[1];
		Globals.sectorId = 1;
		Globals.token = Tokenizer.GetMd5Hash();
		SceneManager.LoadSceneAsync(2);
	}

	/// <summary>
	/// Calls Tick on the matchmaking client once a second until MatchFound stops the loop.
	/// </summary>
	private IEnumerator Wait()
	{
		while (true)
		{
			StationManager.mmClient.Tick();
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Shows the download window, posts the phase completion, raises Globals.currentPhase by one
	/// and hands the new phase to matchmaking. For example, phase value 1 becomes 2, which
	/// PhaseInit treats as a server phase.
	/// </summary>
	private IEnumerator CompletePhase()
	{
		StationManager.instance.downloadWindow.SetActive(true);
		var request = new Dictionary<string, string> {{"token", Tokenizer.GetMd5Hash()}};

		var json = JsonParcer.JsonParcer.ToJson(request);

		yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_COMPLETE_PHASE, json));
		
		// The increment happens only after the request coroutine returns, so CreateTutorial
		// receives the new phase number.
		Globals.currentPhase = (Globals.TutorialPhase) ((int)Globals.currentPhase + 1);
		
		ConnectToServer();
	}
	
	/// <summary>
	/// Pulses the pointer's scale up to about 1.1 and down to about 0.8, changing it by
	/// fixedDeltaTime and waiting fixedDeltaTime seconds per step. With 0.02, one swing of 0.3
	/// takes 15 steps.
	/// </summary>
	private IEnumerator PointerAnimationScale()
	{
		float scale = 1f;
		while (true)
		{
			while (pointer.localScale.x < 1.1f)
			{
				scale += Time.fixedDeltaTime;
				pointer.localScale = new Vector3(scale,scale);
				// The local scale variable starts at 1 and drives the size, so the pulse always
				// begins from scale 1.
				yield return new WaitForSeconds(Time.fixedDeltaTime);
			}
			while (pointer.localScale.x > 0.8f)
			{
				scale -= Time.fixedDeltaTime;
				pointer.localScale = new Vector3(scale,scale);
				yield return new WaitForSeconds(Time.fixedDeltaTime);
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Alternately shrinks the pointer's scale by 0.05 every 0.1 seconds down to 0.8, then grows it
	/// back to 1. For example, going from 1 to 0.8 takes 4 steps, about 0.4 seconds.
	/// </summary>
	private IEnumerator ReSizeClickField()
	{
		while (true)
		{
			while (pointer.localScale.x > 0.8f)
			{
				pointer.localScale = new Vector3(pointer.localScale.x - 0.05f,pointer.localScale.y - 0.05f);
				yield return new WaitForSeconds(0.1f);
			}
			yield return null;
			while (pointer.localScale.x < 1f)
			{
				pointer.localScale = new Vector3(pointer.localScale.x + 0.05f,pointer.localScale.y + 0.05f);
				yield return new WaitForSeconds(0.1f);
			}
			
			yield return null;
		}
	}
}
