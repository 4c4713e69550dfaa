/*
 * Temporarily takes over the main camera object to watch a character. Run adds this component next
 * to Scene.Camera, whose own enabled flag is cleared so this component controls the transform.
 * Every LateUpdate it keeps the view aimed at the character's eyes. It removes itself when
 * Scene.Camera is re-enabled, the character is gone or dead, or Finish is called, and OnDestroy
 * hands control back.
 */
using UnityEngine;

public class KillCamera : MonoBehaviour
{
    private Character _character;
    /// <summary>
    /// Real-time frame step, computed in Update for use in LateUpdate.
    /// </summary>
    private float _dt;
    
    #region INIT
    public void Init(Character character)
    {
        _character = character;
        
        // Turning the usual camera controller off is what keeps this component in charge;
        // re-enabling it elsewhere ends the kill camera.
        Scene.Camera.enabled = false;
        camera.fieldOfView = 55.0f;
    }
    #endregion
    
    #region GAMELOOP
    void Update()
    {
        // Dividing by timeScale gives real-time steps, so slow motion does not slow the camera. A
        // timeScale of zero gives a step of zero.
        _dt = Time.timeScale > 0.0f ? Time.deltaTime / Time.timeScale : 0.0f;
    }
    
    void LateUpdate()
    {
        // Any of these three conditions removes the component, which triggers OnDestroy and
        // restores the normal camera.
        if( Scene.Camera.enabled || _character == null || _character.IsNotAlive() )
        {
            Destroy(this);
            return;
        }
        
        Vector3 toThePlayer = ( Scene.Player.transform.position - _character.transform.position ).normalized;
        transform.position = Vector3.Lerp( transform.position, _character.transform.position + toThePlayer * 0.0f + Vector3.up * 0.0f , _dt * 0.0f);
        // Turned to the character's eyes every frame so the view tracks movement.
        transform.LookAt(_character.Eyes());
    }
    
    void OnDestroy()
    {
        // During scene teardown there may be no camera to restore.
        if( Scene.Exists() )
        {
            Scene.Camera.enabled = true;
            Scene.Camera.ResetOnEnableDamping();
        }
    }
    
    public void Finish(float time)
    {
        // The callback passed to Charge calls Finish, which destroys this component.
        gameObject.AddComponent<RTMiniScript>().Charge(time, null, null, null, (s) =>
        {
            Finish();      
        });
    }
    
    public void Finish()
    {
        Destroy(this);
    }
    #endregion
    
    #region STATIC
    public static KillCamera Run(Character character)
    {
        if( character != null )
        {
            // Attaching to the main camera's object makes this component share the Camera it
            // configures in Init.
            KillCamera cam = Scene.Camera.gameObject.AddComponent<KillCamera>();
            cam.Init(character);
            
            return cam;
        }
        else
        {
            return null;
        }
    }
    #endregion
}
