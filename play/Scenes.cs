/*
 * Register gives Host one builder per scene name. Host runs the chosen builder after destroying
 * the previous scene's roots. The two game scenes share BuildCamera and BuildPlayer and differ in
 * their other objects and in where the player starts. The main menu scene holds only one object,
 * with a MainMenuController.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

// The three scenes the game loads by name, built from the game's own components as the engine's
// scene files would hold them.
public static class Scenes
{
    public static void Register()
    {
        Host.AddScene("MainMenu", () => new GameObject("Main Menu").AddComponent<MainMenuController>());
        Host.AddScene("SampleScene", BuildStation);
        Host.AddScene("TunnelScene", BuildTunnel);
    }

    private static void BuildStation()
    {
        BuildCamera();
        Light2D light = new GameObject("Station Light").AddComponent<Light2D>();
        light.lightType = Light2D.LightType.Global;
        light.intensity = 1f;
        new GameObject("Fuel HUD").AddComponent<FuelHud>();
        GameObject generator = new GameObject("Generator");
        generator.transform.position = new Vector3(4f, 0f, 0f);
        generator.AddComponent<GeneratorRefueling>();
        new GameObject("StationReturnPoint").transform.position = new Vector3(0f, 6.5f, 0f);
        BuildPlayer(new Vector2(0f, 0f));
    }

    private static void BuildTunnel()
    {
        BuildCamera();
        new GameObject("Fuel HUD").AddComponent<FuelHud>();
        new GameObject("Tunnel").AddComponent<TunnelSceneBuilder>();
        BuildPlayer(new Vector2(-42.54f, 0.12f));
    }

    private static void BuildCamera()
    {
        // The tag is set before any component is added, so the Awake of each added component
        // already sees it.
        GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        // At z -10 the camera sits in front of the z = 0 plane that the scene objects use.
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        // This is half the view height, so the view is 6.7 world units tall.
        camera.orthographicSize = 3.35f;
        cameraObject.AddComponent<CameraFollow2D>();
    }

    // As a prefab would be: built inactive, its serialized field set, then activated, since the
    // engine fills serialized fields before Awake.
    private static void BuildPlayer(Vector2 position)
    {
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.SetActive(false);
        player.transform.position = position;
        player.AddComponent<SpriteRenderer>().sprite =
            Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        Rigidbody2D body = player.AddComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Dynamic;
        // With no gravity and frozen rotation, the body moves only where forces and collisions
        // push it, and it never spins.
        body.gravityScale = 0f;
        body.freezeRotation = true;
        player.AddComponent<CircleCollider2D>().radius = 0.3f;
        PlayerMovement2D movement = player.AddComponent<PlayerMovement2D>();
        // The asset file is read from the program's own folder; if it is missing, ReadAllText
        // throws and the scene build stops there.
        typeof(PlayerMovement2D).GetField("inputActions", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(movement, InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions"))));
        player.AddComponent<OxygenSystem>();
        player.AddComponent<SceneTransitionController>();
        // On activation, each component in the order added gets Awake and then OnEnable before the
        // next one does.
        player.SetActive(true);
    }
}
