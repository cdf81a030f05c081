/*
 * One-shot trigger: when a Player-tagged collider with PlayerPhysics enters, it starts the
 * configured tracks or, with none, stops music, then destroys itself.
 */
using UnityEngine;

public class MusicTrigger : MonoBehaviour
{
    #region serializable
    public Track[] _tracks;
    #endregion

    void OnTriggerEnter(Collider c)
    {
        if (c.tag != "Player" || c.GetComponent<PlayerPhysics>() == null) return;

        if (_tracks != null && _tracks.Length >= 1)
        {
            AudioManager.Get.PlayMusic(_tracks);
        }
        else
        {
            AudioManager.Get.StopMusic();
        }

        Destroy(gameObject);
    }
}
