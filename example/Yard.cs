/*
 * Builds the Yard scene's objects in code: an orthographic camera, an empty IsoWorld, a Managers
 * object with IsoHandler, a LeafHandler capped at 150 leaves and an InputManager, then a ground
 * box, a leaf generator, a leaf spawner and the players. The Leaf and Pile templates are made
 * first because the generator, the spawner and the players keep references to them. Host.Prefab
 * takes each template out of the scene, so only copies made from it take part in frames and
 * searches. Two players come from the same recipe: one stays in the scene, and the other becomes
 * the prefab handed to the InputManager.
 */
using PlayerInput;
using UnityEngine;

/// <summary>
/// The scene "Yard" as the Unity scene holds it, built in code: camera, IsoWorld, managers,
/// ground, leaf generator and spawner, the player, and the Leaf, Pile and player prefabs. Blank
/// textures stand in for the art.
/// </summary>
public static class Yard {
    public static void Build() {
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.orthographicSize = 6;
        // Pitched 30° down and turned 45° about the vertical. Moving 30 units back along the
        // resulting forward direction puts the view axis through the origin.
        camera.transform.rotation = Quaternion.Euler(30, 45, 0);
        camera.transform.position = camera.transform.forward * -30;
        new GameObject("IsoWorld");

        var leaf = Leaf();
        var pile = Pile();

        var managers = new GameObject("Managers");
        managers.AddComponent<IsoHandler>();
        managers.AddComponent<LeafHandler>().MaxLeaves = 150;
        var input = managers.AddComponent<InputManager>();

        var ground = new GameObject("Ground");
        ground.layer = LayerMask.NameToLayer("iso_piece");
        // A 16 x 1 x 16 box centred half a unit down has its top face at y = 0 and spans -8 to 8
        // on x and z.
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(16, 1, 16);
        var groundIso = ground.AddComponent<IsoItem>();
        groundIso.IsoType = IsoItem.IsoTypes.Object;
        groundIso.LinkedImage = Image("GroundImage", ground.transform);

        var generator = new GameObject("LeafGenerator").AddComponent<LeafGenerator>();
        generator.Leafs = new[] { leaf };
        generator.Radius = 4;
        generator.Num = 100;

        var spawner = new GameObject("LeafSpawner").AddComponent<LeafSpawner>();
        spawner.transform.position = new Vector3(0, 3, 0);
        spawner.Leafs = new[] { leaf };
        spawner.Radius = 5;

        // The first player stays in the scene. The second is removed by Host.Prefab and becomes
        // the template the InputManager is given.
        Player(pile);
        var playerPrefab = Player(pile);
        Host.Prefab(playerPrefab.gameObject);
        input.PlayerPrefab = playerPrefab;
    }

    static GameObject Image(string name, Transform parent) {
        var image = new GameObject(name);
        image.transform.parent = parent;
        image.transform.localPosition = Vector3.zero;
        image.AddComponent<MeshFilter>();
        image.AddComponent<MeshRenderer>();
        return image;
    }

    static LeafPhysics Leaf() {
        var leaf = new GameObject("Leaf");
        leaf.layer = LayerMask.NameToLayer("leaf");
        leaf.AddComponent<Rigidbody>();
        leaf.AddComponent<SphereCollider>().radius = 0.05f;
        var image = Image("LeafImage", leaf.transform);
        var quad = new Mesh();
        // A 0.3 by 0.3 square in the image's x-y plane, with its corners listed top right, bottom
        // right, bottom left, top left.
        quad.vertices = new[] { new Vector3(0.15f, 0.15f), new Vector3(0.15f, -0.15f), new Vector3(-0.15f, -0.15f), new Vector3(-0.15f, 0.15f) };
        image.GetComponent<MeshFilter>().sharedMesh = quad;
        image.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", new Texture2D(16, 16) { name = "Leaf" });
        leaf.AddComponent<IsoItem>().LinkedImage = image;
        var physics = leaf.AddComponent<LeafPhysics>();
        Host.Prefab(leaf);
        return physics;
    }

    static Pile Pile() {
        var go = new GameObject("Pile");
        var pile = go.AddComponent<Pile>();
        pile.Mesh = Image("PileMesh", go.transform);
        pile.Height = 0.6f;
        Host.Prefab(go);
        return pile;
    }

    static PlayerController Player(Pile pile) {
        var go = new GameObject("Player");
        go.layer = LayerMask.NameToLayer("player_controller");
        var body = go.AddComponent<CharacterController>();
        // With a centre at y 0.7 and a height of 1.4, the capsule runs from the object's origin up
        // to y 1.4, 0.3 wide in radius.
        body.center = new Vector3(0, 0.7f, 0);
        body.height = 1.4f;
        body.radius = 0.3f;
        var image = Image("PlayerImage", go.transform);
        var anim = go.AddComponent<AnimationHandler>();
        anim.Target = image;
        anim.Animations = new[] { Sheet("Stand", 4), Sheet("Rake", 2) };
        var iso = go.AddComponent<IsoItem>();
        iso.Custom = IsoItem.CustomSort.Capsule;
        iso.IsoPerspective = true;
        iso.LinkedImage = image;
        var player = go.AddComponent<PlayerController>();
        player.LeafsForPile = new[] { 4, 8, 14 };
        player.RakeFlyForce = 5;
        player.PilePrefab = pile;
        return player;
    }

    static AnimationInfo Sheet(string name, int frames) {
        // Cells are 32 pixels square, so a 4-frame Stand sheet is 128 by 128 with one row per
        // direction. The pivot sits 16 pixels in and 30 down, at the horizontal middle near the
        // bottom of a cell.
        return new AnimationInfo { Name = name, Sheet = new Texture2D(frames * 32, 4 * 32) { name = name }, Frames = frames, Offset = new Vector2(16, 30) };
    }
}
