/*
 * Runs a player character's life cycle. Start calls Spawn, which moves the controller to a random
 * spawn point and restores the camera, physics and shadow settings. TakeDamage lowers health only
 * once the race has started, then calls Death. Death switches to the death camera, trims bonus
 * points and starts the Respawn coroutine, which later calls Spawn again. Inside a Photon room,
 * each random sound index is picked once and sent by RPC so that every peer plays the same clip.
 * The dead flag guards TakeDamage and Death and chooses the shadow mode.
 */
using Photon.Pun;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;

public class Player : MonoBehaviour
{
    public int health;
    public int lives = 10;
    /// <summary>
    /// Set by Death and cleared by Spawn; while it is true, TakeDamage and Death return at once.
    /// </summary>
    bool dead = false;
    public ParticleSystem leftFootPart;
    public ParticleSystem rightFootPart;
    public AudioSource ASStep;
    public AudioSource DamageAS;
    public AudioSource WindAS;
    public AudioClip[] stepSounds;
    public AudioClip[] damageSounds;
    public AudioClip[] spawnSounds;
    
    public MeshRenderer[] TorsoToHead;
    public GameObject cam;
    public GameObject DeathCam;
    public RigidbodyFirstPersonController controls;
    public Rigidbody rb;
    public GameObject explosion;
    public PhysicMaterial aliveMat;
    public PhysicMaterial deadMat;
    public CapsuleCollider capCol;
    public GameObject Glider;
    public MeshRenderer FaceRend;
    public Transform HatHolder;
    public Transform BodyHolder;
    public PhotonView PV;
    public TMP_Text nameField;
    public RawImage trackerHead;

    private void Awake()
    {
        // Unity runs Awake even on a disabled component, so this check stops disabled copies from
        // registering with GameManager.
        if (enabled == false)
            return;

        // Once unparented, the death camera no longer moves or rotates with this object.
        DeathCam.transform.parent = null;

        GameManager.Instance.Player = transform.parent.gameObject;
        GameManager.Instance.playerComponent = this;
        GameManager.Instance.profile.LoadSkin();
        // AllBuffered also delivers the name to players who join the room later.
        if (PhotonNetwork.InRoom)
            PV.RPC(nameof(SetName), RpcTarget.AllBuffered, PlayerPrefs.GetString("Username", "name not found"));
    }

    [PunRPC]
    public void SetName(string username)
    {
        nameField.text = username;
    }

    private void LateUpdate()
    {
        // Speed 4 or below gives 0, speed 5 gives 0.1, and speed 6 or above is clamped to 0.2.
        WindAS.volume = Mathf.Clamp((rb.velocity.magnitude - 4) / 10, 0f, .2f);
    }

    void Start()
    {
        Spawn();
    }
    public void ActivateGlider()
    {
        Glider.SetActive(true);
        if (PhotonNetwork.InRoom)
            PV.RPC(nameof(ActivateGliderSync), RpcTarget.Others);
    }
    [PunRPC]
    public void ActivateGliderSync()
    {
        Glider.SetActive(true);
    }
    public void UpdateSkinVisibility()
    {
        // Dead bodies render normally; living ones use ShadowsOnly, which hides the meshes from
        // the camera but keeps their shadows.
        if (dead == true)
        {
            foreach (var mesh in TorsoToHead)
            {
                mesh.shadowCastingMode = ShadowCastingMode.On;
            }
            foreach (var mesh in HatHolder.GetComponentsInChildren<MeshRenderer>())
            {
                mesh.shadowCastingMode = ShadowCastingMode.On;
            }
            foreach (var mesh in BodyHolder.GetComponentsInChildren<MeshRenderer>())
            {
                mesh.shadowCastingMode = ShadowCastingMode.On;
            }
        }
        else
        {
            foreach (var mesh in TorsoToHead)
            {
                mesh.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            }
            foreach (var mesh in HatHolder.GetComponentsInChildren<MeshRenderer>())
            {
                mesh.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            }
            foreach (var mesh in BodyHolder.GetComponentsInChildren<MeshRenderer>())
            {
                mesh.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            }
        }
    }

    public void Spawn()
    {
        // Random.Range with int arguments excludes the upper bound, so spawnIndex is always a valid
        // child index; an empty holder makes GetChild throw.
        int spawnIndex = Random.Range(0, GameManager.Instance.spawnpointHolder.childCount);
        controls.transform.position = GameManager.Instance.spawnpointHolder.GetChild(spawnIndex).position;
        controls.transform.rotation = GameManager.Instance.spawnpointHolder.GetChild(spawnIndex).rotation;
        controls.mouseLook.ReInit();
        controls.enabled = true;
        cam.SetActive(true);
        DeathCam.SetActive(false);
        Glider.SetActive(false);
        GameManager.Instance.UpdatePoints();
        // Death unfreezes rotation so the body can tumble; this puts it back upright.
        rb.freezeRotation = true;
        GameManager.Instance.ShowHealth();
        dead = false;
        UpdateSkinVisibility();
        capCol.material = aliveMat;
        explosion.SetActive(false);
    }

    public void StartRace()
    {
        // Until this runs, health keeps whatever value it had before.
        health = lives;
        GameManager.Instance.ShowHealth();
    }

    public void TakeDamage()
    {
        if (dead == true)
            return;

        // With an empty damageSounds array this returns 0 and the indexing below throws.
        var rand = Random.Range(0, damageSounds.Length);

        if (PhotonNetwork.InRoom)
            PV.RPC(nameof(SyncDamageSound), RpcTarget.Others, rand);

        DamageAS.PlayOneShot(damageSounds[rand]);
        // Hits taken before the race starts play a sound but cost no health.
        if (GameManager.Instance.startedRace)
            --health;

        GameManager.Instance.ShowHealth();
        Debug.Log(health.ToString()+" h / "+lives.ToString()+" l = "+((float)health/lives).ToString());
        // Death runs after every hit that gets past the dead guard.
        Death();
    }

    [PunRPC]
    public void SyncDamageSound(int id)
    {
        DamageAS.PlayOneShot(damageSounds[id]);
    }

    [PunRPC]
    public void SyncSpawnSound(int id)
    {
        DamageAS.PlayOneShot(spawnSounds[id]);
    }

    public void Death()
    {
        if (dead == true)
            return;

        dead = true;
        rb.drag = 0;
        controls.enabled = false;
        cam.SetActive(false);
        DeathCam.SetActive(true);
        UpdateSkinVisibility();
        rb.freezeRotation = false;
        capCol.material = deadMat;
        if (!GameManager.Instance.won)
            GameManager.Instance.extraPoints -= GameManager.Instance.extraPoints / 10f;
        GameManager.Instance.UpdatePoints();
        StartCoroutine(Respawn());
    }
    public IEnumerator Respawn()
    {
        // The remote RespawnSync runs its own timers alongside this coroutine.
        if (PhotonNetwork.InRoom)
            PV.RPC(nameof(RespawnSync), RpcTarget.Others);
        controls.anim.SetFloat("speed", 0);
        yield return new WaitForSeconds(3);
        explosion.SetActive(true);
        // Integer Range gives each axis a value from -180 to 179.
        rb.AddTorque(new Vector3(Random.Range(-180, 180), Random.Range(-180, 180), Random.Range(-180, 180)));
        rb.drag = 0;
        yield return new WaitForSeconds(3);
        // Lose is called, but Spawn still runs afterwards.
        if (health == 0)
        {
            GameManager.Instance.Lose();
        }
        Spawn();
        yield return new WaitForSeconds(1);
        var rand = Random.Range(0, spawnSounds.Length);
        if (PhotonNetwork.InRoom)
            PV.RPC(nameof(SyncSpawnSound), RpcTarget.Others, rand);
        DamageAS.PlayOneShot(spawnSounds[rand]);
    }

    [PunRPC]
    public IEnumerator RespawnSync()
    {
        yield return new WaitForSeconds(3);
        explosion.SetActive(true);
        yield return new WaitForSeconds(3);
        // Remote copies switch the explosion off here; on the local copy, Spawn does it.
        explosion.SetActive(false);
        Glider.SetActive(false);
    }
    

    /// <summary>
    /// A random step clip is chosen independently on each call.
    /// </summary>
    public void LeftFoot()
    {
        leftFootPart.Play();
        ASStep.PlayOneShot(stepSounds[Random.Range(0, stepSounds.Length)]);
    }
    public void RightFoot()
    {
        rightFootPart.Play();
        ASStep.PlayOneShot(stepSounds[Random.Range(0, stepSounds.Length)]);
    }

    [PunRPC]
    public void SyncSkin(int faceID,int hatID, int bodyID)
    {
        // Each holder hides all its children and then shows the one at the given index; an index
        // out of range makes GetChild throw.
        FaceRend.material.mainTexture = GameManager.Instance.profile.Faces[faceID];
        trackerHead.texture = GameManager.Instance.profile.Faces[faceID];
        foreach (Transform child in HatHolder)
        {
            child.gameObject.SetActive(false);
        }
        HatHolder.GetChild(hatID).gameObject.SetActive(true);

        foreach (Transform child in BodyHolder)
        {
            child.gameObject.SetActive(false);
        }
        BodyHolder.GetChild(bodyID).gameObject.SetActive(true);

    }

    /// <summary>
    /// Plays and syncs a damage sound the same way TakeDamage does, but without health loss or
    /// death.
    /// </summary>
    public void DoSound()
    {
        var rand = Random.Range(0, damageSounds.Length);

        if (PhotonNetwork.InRoom)
            PV.RPC(nameof(SyncDamageSound), RpcTarget.Others, rand);

        DamageAS.PlayOneShot(damageSounds[rand]);
    }
}
