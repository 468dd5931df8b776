/*
 * Plays the splash video and starts loading MainScene2 asynchronously at once, then after 0.2
 * seconds shows the loading page and calls StartLoading while the scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class Splash : MonoBehaviour {

    [SerializeField]
    private GameObject _loadingPage = null;
    [SerializeField]
    private LoadingObject _loadingObject = null;

    private void Start() {
        PlayingVideo.PlayVideo(VideoType.Splash, FullScreenMovieScalingMode.AspectFit);
        StartCoroutine(ShowLoading());
        SceneManager.LoadSceneAsync("MainScene2");
    }

    private IEnumerator ShowLoading() {
        yield return new WaitForSeconds(0.2f);
        _loadingPage.SetActive(true);
        _loadingObject.StartLoading();
    }
}
