/*
 * Shares text, optionally with a fresh screenshot, through the Android share chooser.
 * ShareScreenshotWithText removes the old capture, asks Unity for a new one and starts a coroutine
 * that checks every frame until the file exists, then calls Share. Share builds an ACTION_SEND
 * intent through the Java bridge, attaches a file URI only when an image path is given, and opens
 * a chooser from Unity's current activity.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class NativeShare : MonoBehaviour {

	private static NativeShare _nativeShare;
	/// <summary>
	/// Used bare for the capture and joined to persistentDataPath to find the result, so both must
	/// name the same file.
	/// </summary>
	string ScreenshotName="screenshot.png";
	   public void ShareScreenshotWithText (string text) 
		{
		string screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
		// The screenshot is written at the end of the frame, so the share waits for the new file.
		File.Delete (screenShotPath);
		Application.CaptureScreenshot (ScreenshotName);
			StartCoroutine (ShareWhenSaved (text, screenShotPath));
		}
		IEnumerator ShareWhenSaved (string text, string screenShotPath)
		{
			while (!File.Exists (screenShotPath))
				yield return null;
			Share (text, screenShotPath, string.Empty, string.Empty);
		}
	 public void ShareOnlyText (string text, string subject = "") 
	 {
			// A null image path skips the stream extra and selects the text/plain type in Share.
			Share (text, null, subject, string.Empty);
	 }
	
	  public void Share (string shareText, string imagePath, string subject = "", string url = "") 
		{
			
	        AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
	        AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
	        intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));
	        
	        if (!string.IsNullOrEmpty (imagePath)) {
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file://" + imagePath);
	       	 intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_STREAM"), uriObject);
	        }
	     
	        // Text only is shared as plain text, so text-only targets are offered too.
	        intentObject.Call<AndroidJavaObject> ("setType", string.IsNullOrEmpty (imagePath) ? "text/plain" : "image/png");
	        intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_TEXT"), shareText);
	        intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_SUBJECT"), subject);
	
	        AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
	        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
	        // The subject is also the chooser's title, so the screenshot share shows an empty
	        // title.
	        AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, subject);
	        currentActivity.Call ("startActivity", jChooser);
			
			
			

	    }
		
		
	
	 public static NativeShare instance {
			get {
				// The found object is cached; if none exists, null is returned and the scene is
				// searched again on the next access.
				if (_nativeShare == null) {
					_nativeShare = FindObjectOfType (typeof(NativeShare)) as NativeShare;
				}
			return _nativeShare;
			}
		}
		

}
