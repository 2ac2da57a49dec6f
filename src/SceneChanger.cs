/*
 * Loads a scene by its build index, for use from UI events.
 */
using UnityEngine;

using UnityEngine.SceneManagement;



public class SceneChanger : MonoBehaviour

{

    public void ChangeScene(int id)

    {

        SceneManager.LoadScene(id);

    }

}
