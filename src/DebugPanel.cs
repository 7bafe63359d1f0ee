/*
 * Drives a debug overlay whose child panels, labels and scroll view are found by name under this
 * object in Awake, which also hides the info and log panels. While the info panel is shown, Update
 * averages the frame rate over 0.2-second windows and refreshes the managed memory, graphics tier
 * and elapsed-time labels. While the component is enabled, every Unity log message is appended to
 * the log text in a colour matching its type, and the view scrolls to the bottom. Static members
 * let other code raise alerts and poll whether the skip control is held.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
	{
	public const float INTERVAL = 0.2f;
	/// <summary>
	/// Bytes per megabyte, used to turn the managed heap size into MB.
	/// </summary>
	public const float Mega = 1024 * 1024;
	
	/// <summary>
	/// True only between pointer down and pointer up on the skip control; static so other code can
	/// poll it.
	/// </summary>
	public static bool SkipPressed = false;

	private float totalFPS;
	private int frames;

	private float timer;
	/// <summary>
	/// Static and never cleared, so alerts accumulate across calls and across panel instances.
	/// </summary>
	private static string alertText = string.Empty;

	/// <summary>
	/// Looks up the canvas and panels by name on each call. For example, calls with "A" and then
	/// "B" show "ALERT: A, B".
	/// </summary>
	public static void ShowDevAlert(string alert = "")
		{
		if (alertText != string.Empty)
			{
			alertText = alertText + ", ";
			}
		
		alertText += alert;
		
		GameObject canvas = GameObject.Find("Canvas");
		GameObject debugPanel = GameUtils.FindDeepChild( canvas, "DebugPanel" );
		debugPanel.SetActive( true );

		GameObject debugAlert = GameUtils.FindDeepChild( debugPanel, "DebugAlert" );
		debugAlert.SetActive( true );
		Text text = debugAlert.GetComponentInChildren<Text>();
		text.text = "ALERT: " + alertText;
		}
	
	public void Open()
		{
		DebugInfoPanel.SetActive(true);
		}
	
	public void Close()
		{
		DebugInfoPanel.SetActive(false);
		}
	
	public void ToggleLog()
		{
		LogPanel.SetActive( !LogPanel.activeSelf );
		ScrollToBottom();
		}
	
	public void OnSkipPointerDown()
		{
		SkipPressed = true;
		}
	
	public void OnSkipPointerUp()
		{
		SkipPressed = false;
		}

	protected UnityEngine.GameObject DebugInfoPanel;
	protected UnityEngine.GameObject LogPanel;
	
	protected UnityEngine.UI.Text FPSLabel;
	protected UnityEngine.UI.Text MEMLabel;
	protected UnityEngine.UI.Text TierLabel;
	protected UnityEngine.UI.Text TimeLabel;
	
	protected UnityEngine.UI.Text LogText;
	protected UnityEngine.UI.ScrollRect LogScrollRect;

	public void Awake()
		{
		DebugInfoPanel = GameUtils.FindDeepChild( this.gameObject, "DebugInfoPanel" );
		LogPanel = GameUtils.FindDeepChild( this.gameObject, "LogPanel" );
		LogPanel.SetActive( false );
		
		FPSLabel = GameUtils.FindDeepChild( this.gameObject, "FPSLabel" ).GetComponent<Text>();
		MEMLabel = GameUtils.FindDeepChild( this.gameObject, "MEMLabel" ).GetComponent<Text>();
		TierLabel = GameUtils.FindDeepChild( this.gameObject, "TierLabel" ).GetComponent<Text>();
		TimeLabel = GameUtils.FindDeepChild( this.gameObject, "TimeLabel" ).GetComponent<Text>();
		
		LogText = GameUtils.FindDeepChild( this.gameObject, "LogText" ).GetComponent<Text>();
		LogText.text = string.Empty;
		
		LogScrollRect = GameUtils.FindDeepChild( this.gameObject, "LogScrollRect" ).GetComponent<ScrollRect>();
		
		TierLabel.text = Graphics.activeTier.ToString();

		// Hiding the info panel makes Update return early until Open is called.
		Close();
		timer = 0;
		}

	public void OnEnable()
		{
		// Pairing this with the removal in OnDisable stops the handler from receiving messages
		// while the panel is disabled.
		Application.logMessageReceived += logMessageReceived;
		}
	
	public void OnDisable()
		{
		Application.logMessageReceived -= logMessageReceived;
		}
	
	public void Update()
		{
		if (!DebugInfoPanel.activeSelf) { return; }
		
		timer += Time.deltaTime;
		// Each frame contributes timeScale / deltaTime; for example, 0.02 s at scale 1 adds 50.
		// The window sum is divided by the frame count.
		totalFPS += Time.timeScale / Time.deltaTime;
		frames += 1;
		
		if (timer >= INTERVAL)
			{
			float fps = totalFPS/frames;
			FPSLabel.text = "FPS: " + fps.ToString("F2");

			// Passing false reads the heap size without forcing a collection first.
			float mem = (System.GC.GetTotalMemory(false)/Mega);
			MEMLabel.text = "MB: " + mem.ToString("F2");

			timer = 0;
			totalFPS = 0;
			frames = 0;
			
			TimeSpan time = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
			// Minutes are not wrapped into hours, so 3725 seconds shows "Time: 62:05".
			TimeLabel.text = String.Format( "Time: {0}:{1:00}", ((int)time.TotalMinutes), time.Seconds);
			}
		}
	
	private void logMessageReceived( string logString, string stackTrace, LogType type )
		{
		switch (type)
			{
			case LogType.Error:
				// Each entry opens a colour tag that the line after the switch closes; a type outside
				// these cases would leave a stray closing tag.
				LogText.text += "<color='#FF0000'>ERROR: ";
				break;

			case LogType.Warning:
				LogText.text += "<color='#00BA3C'>WARNING: ";
				break;

			case LogType.Log:
				LogText.text += "<color='#0600BA'>LOG: ";
				break;
				
			case LogType.Assert:
				LogText.text += "<color='#0600BA'>ASSERT: ";
				break;
				
			case LogType.Exception:
				LogText.text += "<color='#FF0000'>EXCEPTION: ";
				break;
			}

		// Closes the colour tag opened by the matching case above.
		LogText.text += logString + "\n</color>";

		ScrollToBottom();
		}
	
	protected void ScrollToBottom()
		{
		Vector2 pos = LogScrollRect.normalizedPosition;
		// A y value of 0 is the bottom of the scroll range; x keeps its current value.
		pos.y = 0.0f;
		LogScrollRect.normalizedPosition = pos;
		}
	}
