/*
 * Returns from this scene by fading the root UI out, then loading the scene SaveManager names, or
 * a fixed scene name when there is no manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameScene : SceneBase
{
    [SerializeField] private UITransition rootTransition;
    protected override void Start()
    {
        base.Start();
       

    }
   
   public async  void BackClicked()
    {
        
        string backScene = SaveManager.Instance != null
           ? SaveManager.Instance.GetReturnSceneOrDefault("02_PlayGame")
           : "02_PlayGame";
        // The load waits for the fade-out to finish, so the scene never switches mid-transition.
        await rootTransition.TransitionOutWait();

        SceneManager.LoadScene(backScene);
    }


}
