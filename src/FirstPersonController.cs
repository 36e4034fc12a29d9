/*
 * Setup finds the camera and records the spawn point. Update applies yaw to the body and pitch to
 * the camera, moves horizontally, then either flies (noclip) or applies jumping and gravity
 * against a downward ground ray. updateRaycast fills raycastHits, leaving out the player's own
 * colliders, and the teleport methods move the body and stop vertical motion. While a menu is open
 * the cursor is free and Update does nothing.
 */
using System;
using UnityEngine;

// The player: walks (WASD, Shift to run, Space to jump) and looks (mouse), flies through everything with noclip, and
// casts the crosshair ray that the tools, tooltips and prompts read.
public class FirstPersonController : MonoBehaviour
{
    public Camera characterCamera;
    public float walkSpeed = 4;
    public float runSpeed = 8;
    public float jumpSpeed = 5;
    public float gravity = 15;
    public float lookSensitivity = 2;
    public float raycastDistance = 100;

    /// <summary>
    /// Only the first raycastHitsCount entries are current, and RaycastNonAlloc drops any hits
    /// beyond the 32 slots.
    /// </summary>
    [NonSerialized]
    public RaycastHit[] raycastHits = new RaycastHit[32];
    [NonSerialized]
    public int raycastHitsCount;

    [NonSerialized]
    public bool noclip;
    [NonSerialized]
    public Vector3 fakePosition;

    private bool menuOpen;
    private float pitch;
    private float verticalSpeed;
    private Vector3 spawnPosition;
    private RaycastHit[] groundHits = new RaycastHit[8];
    private static readonly RaycastHitComparer hitComparer = new RaycastHitComparer();

    const int raycastMask = ~Constants.LAYER_IGNORE_RAYCAST;

    public void Setup()
    {
        if (characterCamera == null)
        {
            characterCamera = GetComponentInChildren<Camera>();
        }
        spawnPosition = transform.position;
        SetMenuState(false);
    }

    public void SetMenuState(bool open)
    {
        menuOpen = open;
        Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = open;
    }

    public void updateRaycast()
    {
        var ray = new Ray(characterCamera.transform.position, characterCamera.transform.forward);
        // Entries past the returned count are stale, so only the kept range is sorted.
        raycastHitsCount = removeOwnHits(raycastHits, Physics.RaycastNonAlloc(ray, raycastHits, raycastDistance, raycastMask));
        Array.Sort(raycastHits, 0, raycastHitsCount, hitComparer);
    }

    private int removeOwnHits(RaycastHit[] hits, int count)
    {
        // Compacts in place, keeping the order of the hits it keeps; for example, [own, wall, own,
        // floor] becomes [wall, floor] and returns 2.
        int kept = 0;
        for (int i = 0; i < count; i++)
        {
            if (hits[i].collider.GetComponentInParent<FirstPersonController>() != this)
            {
                hits[kept++] = hits[i];
            }
        }
        return kept;
    }

    public void setPosition(Vector3 position, Vector3 rotation)
    {
        teleport(position);
        // rotation.x becomes the camera pitch and rotation.y the body yaw; rotation.z is ignored.
        pitch = rotation.x;
        transform.eulerAngles = new Vector3(0, rotation.y, 0);
        characterCamera.transform.localEulerAngles = new Vector3(pitch, 0, 0);
    }

    public void teleport(Vector3 position)
    {
        transform.position = position;
        // Clearing vertical speed keeps a fall or jump from carrying over after the move.
        verticalSpeed = 0;
    }

    public void teleportToRespawn()
    {
        var respawn = FindFirstObjectByType<RespawnTransform>();
        // Without a RespawnTransform in the scene, the player returns to the position recorded in
        // Setup.
        teleport(respawn != null ? respawn.transform.position : spawnPosition);
    }

    public void returnToFakePosition()
    {
        teleport(fakePosition);
    }

    void Update()
    {
        if (menuOpen)
        {
            return;
        }
        float dt = Time.deltaTime;

        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y + Input.GetAxis("Mouse X") * lookSensitivity, 0);
        // Pitch is kept within ±89 degrees so the view never flips over the top.
        pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * lookSensitivity, -89, 89);
        characterCamera.transform.localEulerAngles = new Vector3(pitch, 0, 0);

        Vector3 input = new Vector3(axis(KeyCode.D, KeyCode.A), 0, axis(KeyCode.W, KeyCode.S));
        // Normalizing keeps diagonal speed equal to straight speed: (1,0,1) becomes about
        // (0.71,0,0.71).
        if (input.sqrMagnitude > 1)
        {
            input.Normalize();
        }
        float speed = Input.GetKey(KeyCode.LeftShift) ? runSpeed : walkSpeed;

        if (noclip)
        {
            // fly where the camera looks, Space up
            Vector3 fly = characterCamera.transform.rotation * input + Vector3.up * (Input.GetKey(KeyCode.Space) ? 1 : 0);
            transform.position += fly * speed * dt;
            verticalSpeed = 0;
            return;
        }

        // Moves by setting the position directly, so colliders in the way do not stop horizontal
        // movement.
        transform.position += transform.rotation * input * speed * dt;

        // fall onto the nearest floor below; with no floor below, stay at this height
        float toGround = groundDistance();
        if (toGround < 0)
        {
            verticalSpeed = 0;
            return;
        }
        // A jump can start only when on the ground and not already rising.
        if (toGround <= 0.001f && verticalSpeed <= 0)
        {
            verticalSpeed = Input.GetKeyDown(KeyCode.Space) ? jumpSpeed : 0;
        }
        else
        {
            verticalSpeed -= gravity * dt;
        }
        // The downward step is limited to the distance to the floor, so a fast fall lands exactly
        // on it; for example, speed -10 at dt 0.02 wants -0.2, but with the floor 0.05 below it
        // moves -0.05.
        transform.position += Vector3.up * Mathf.Max(verticalSpeed * dt, -toGround);
    }

    private float groundDistance()
    {
        // The ray starts half a unit above the feet, so a floor up to 0.5 above them still counts
        // as ground at distance 0 instead of being missed.
        var ray = new Ray(transform.position + Vector3.up * 0.5f, Vector3.down);
        int count = removeOwnHits(groundHits, Physics.RaycastNonAlloc(ray, groundHits, 50, raycastMask));
        float nearest = float.PositiveInfinity;
        for (int i = 0; i < count; i++)
        {
            nearest = Mathf.Min(nearest, groundHits[i].distance - 0.5f);
        }
        // -1 means there is no floor within the 50-unit ray.
        return float.IsPositiveInfinity(nearest) ? -1 : Mathf.Max(nearest, 0);
    }

    private static float axis(KeyCode positive, KeyCode negative)
    {
        return (Input.GetKey(positive) ? 1 : 0) - (Input.GetKey(negative) ? 1 : 0);
    }
}
