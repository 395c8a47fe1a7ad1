// Cluckheaven's build list (StudioSplash, HomeScreen, SampleScene), each scene built in code as its Unity scene held it.
using System;
using System.Collections.Generic;
using Meltatix;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

namespace Cluckheaven.Example
{
    /// <summary>
    /// Builds each scene's objects in code; Register hands the three public builders to the engine
    /// under their scene names, with SampleScene built by Farm.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("StudioSplash", StudioSplash);
            Engine.RegisterScene("HomeScreen", HomeScreen);
            Engine.RegisterScene("SampleScene", Farm);
        }

        /// <summary>
        /// Default material for every Prim; Farm sets it before making any primitive, and Clouds
        /// and Pond replace it where another look is needed.
        /// </summary>
        static Material lit;

        static GameObject Obj(string name, Transform parent = null, Vector3 at = default)
        {
            var go = new GameObject(name);
            Place(go, parent, at);
            return go;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps at as an offset from the parent; with no
        /// parent it is the world position.
        /// </summary>
        static void Place(GameObject go, Transform parent, Vector3 at)
        {
            if (parent) go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
        }

        // A unit primitive (mesh, renderer and, when asked, its collider) scaled to size.
        static GameObject Prim(PrimitiveType type, string name, Transform parent, Vector3 at, Vector3 size, bool collider = true)
        {
            // CreatePrimitive gives a unit-sized mesh with a matching collider, so size is the
            // final extent: a cube of size (60, 2, 60) is 60 wide and 2 tall.
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            // DestroyImmediate removes the collider now rather than at the end of the frame, so a
            // collider added afterwards, like the pond bed's MeshCollider, is the only one on the
            // object.
            if (!collider) Object.DestroyImmediate(go.GetComponent<Collider>());
            Place(go, parent, at);
            // Scale is local, so a child's size multiplies with its parent's: a head of .45 on a
            // duck visual of .4 comes out .18 across.
            go.transform.localScale = size;
            go.GetComponent<Renderer>().sharedMaterial = lit;
            return go;
        }

        /// <summary>
        /// Spheres made this way never have a collider.
        /// </summary>
        static Transform Part(string name, Transform parent, Vector3 at, float size) =>
            Prim(PrimitiveType.Sphere, name, parent, at, Vector3.one * size, false).transform;

        static Material Mat(string shader, Color color) => new Material(Shader.Find(shader)) { color = color };

        /// <summary>
        /// The splash component gets the CanvasGroup on its own object and a second one on a child
        /// named Branding.
        /// </summary>
        public static void StudioSplash()
        {
            var go = Obj("Studio splash");
            var splash = go.AddComponent<Meltatix.StudioSplash>();
            splash.canvasGroup = go.AddComponent<CanvasGroup>();
            splash.brandingGroup = Obj("Branding", go.transform).AddComponent<CanvasGroup>();
        }

        public static void HomeScreen()
        {
            var camera = Obj("Menu camera", null, new Vector3(0, 2, -6));
            // The MainCamera tag is what makes this camera Camera.main.
            camera.tag = "MainCamera";
            var view = camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            Obj("Home screen").AddComponent<Meltatix.HomeScreen>().menuCamera = view;
        }

        /// <summary>
        /// Objects that are handed to components exist before those components get them: the crate
        /// and chicken templates, the farmer, the main camera and the grass layer.
        /// </summary>
        public static void Farm()
        {
            // lit must exist before the first Prim below, because Prim puts it on every renderer
            // it makes.
            lit = Mat("Universal Render Pipeline/Lit", new Color(.62f, .72f, .45f));
            var soft = Mat("Universal Render Pipeline/Unlit", new Color(1f, 1f, 1f, .8f));

            // Two islands joined by a bridge; every walkable top is at y = 0.
            var island = Prim(PrimitiveType.Cube, "Main island", null, new Vector3(0, -1, 0), new Vector3(60, 2, 60));
            // Walkable tops: the main island spans x -30 to 30 with its top at -1 + 1 = 0, the
            // bridge spans x 30 to 40 with its top at -.15 + .15 = 0, and the forest island spans
            // x 40 to 70, so the bridge meets both edges.
            Prim(PrimitiveType.Cube, "Wooden bridge", null, new Vector3(35, -.15f, 0), new Vector3(10, .3f, 3));
            var forest = Prim(PrimitiveType.Cube, "Forest island", null, new Vector3(55, -1, 0), new Vector3(30, 2, 30));

            // Prefabs: templates kept under an inactive holder, so that their copies come out active as prefab instances do.
            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var chicken = Obj("Wild Chicken", prefabs);
            chicken.AddComponent<WildChickenAgent>();
            // The body collider, centred .35 up with radius .3, covers y .05 to .65 and stands in
            // for the model, which is made without a collider.
            var body = chicken.AddComponent<SphereCollider>();
            body.center = new Vector3(0, .35f, 0);
            body.radius = .3f;
            var model = Prim(PrimitiveType.Sphere, "Model", chicken.transform, new Vector3(0, .35f, 0), new Vector3(.4f, .5f, .5f), false);
            model.AddComponent<Animator>();
            model.AddComponent<ChickenAnimation>();
            // Wing offsets are in the model's scaled space: .5 times its x scale of .4 puts each
            // wing .2 from the centre.
            Obj("Wing.L", model.transform, new Vector3(-.5f, 0, 0));
            Obj("Wing.R", model.transform, new Vector3(.5f, 0, 0));
            var crate = Obj("Chicken box", prefabs);
            crate.AddComponent<ShippingCrate>();
            Prim(PrimitiveType.Cube, "Crate", crate.transform, new Vector3(0, .2f, 0), new Vector3(.9f, .4f, .7f), false);
            // Three slats at z -.23, 0 and .23, each .18 deep, lie on the crate top at y .4 with
            // gaps of .05 between them.
            for (int i = 0; i < 3; i++)
                Prim(PrimitiveType.Cube, "Lid slat", crate.transform, new Vector3(0, .42f, (i - 1) * .23f), new Vector3(.9f, .03f, .18f), false);

            // The farmer at the origin, facing +z, with the arm chain the bucket and sack poses bend.
            var farmer = Obj("Farmer");
            var controller = farmer.AddComponent<CharacterController>();
            // A centre of .9 and a height of 1.8 put the capsule's bottom at y 0, so the farmer
            // stands on the island top.
            controller.center = new Vector3(0, .9f, 0);
            controller.height = 1.8f;
            controller.radius = .35f;
            var movement = farmer.AddComponent<FarmerMovement>();
            var catcher = farmer.AddComponent<FarmerChickenCatching>();
            var strength = farmer.AddComponent<FarmerStrength>();
            // The shipping box gets the inactive crate template, not a live crate.
            farmer.AddComponent<FarmerShippingBox>().cratePrefab = crate;
            farmer.AddComponent<FarmerFarmInteraction>();
            farmer.AddComponent<FarmerSupplies>();
            farmer.AddComponent<FarmerWaterBucket>();
            farmer.AddComponent<FarmQuests>();
            farmer.AddComponent<MeltatixHUD>();
            farmer.AddComponent<ChickenCarePanel>();
            var figure = Obj("Model", farmer.transform);
            figure.AddComponent<Animator>();
            foreach (var side in new[] { "L", "R" })
            {
                // Each arm is a chain of upper arm, forearm and hand: the hand ends .58 below the
                // shoulder, at y .84 in the model.
                var upper = Obj("UpperArm." + side, figure.transform, new Vector3(side == "L" ? -.27f : .27f, 1.42f, 0));
                var hand = Obj("Hand." + side, Obj("Forearm." + side, upper.transform, new Vector3(0, -.3f, 0)).transform, new Vector3(0, -.28f, 0));
                // The catcher gets the hand transforms at the ends of these chains.
                if (side == "L") catcher.leftHand = hand.transform; else catcher.rightHand = hand.transform;
            }

            // The player camera starts 11.1 up and 10 back along -z from the farmer's origin.
            var cameraObject = Obj("Main Camera", null, new Vector3(0, 11.1f, -10));
            cameraObject.tag = "MainCamera";
            var view = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AudioListener>();
            var follow = cameraObject.AddComponent<FarmerFollowCamera>();
            follow.target = farmer.transform;
            cameraObject.AddComponent<CameraObstructionFade>();
            movement.movementCamera = cameraObject.transform;

            // Both pens sit on the z = 9 line, 10 apart, with the open pen at -x.
            Pen("Open pen", ChickenEnclosure.Housing.OpenPen, new Vector3(-5, 0, 9));
            Pen("Covered cage", ChickenEnclosure.Housing.CoveredCage, new Vector3(5, 0, 9));

            // Meadow offsets are local to the population: the meadow group at (0, 0, -12) gives
            // meadows at (-6, 0, -12), (5, 0, -14) and (0, 0, -19); the forest group at (56, 0, 0)
            // gives (50, 0, -6), (60, 0, -5) and (59, 0, 7), inside the forest island's x 40 to
            // 70.
            Population("Meadow chickens", new Vector3(0, 0, -12), island.transform, farmer.transform, chicken, false,
                new Vector3(-6, 0, 0), new Vector3(5, 0, -2), new Vector3(0, 0, -7));
            Population("Forest chickens", new Vector3(56, 0, 0), forest.transform, farmer.transform, chicken, true,
                new Vector3(-6, 0, -6), new Vector3(4, 0, -5), new Vector3(3, 0, 7));

            // The delivery truck waits at the loading point; its route runs west and south-west to the island's edge.
            var route = Obj("Truck route").AddComponent<TruckRoute>();
            route.ground = island.transform;
            // The route object sits at the origin, so these points are world positions, and the
            // truck starts on the first one.
            route.points = new List<Vector3> { new Vector3(-6, 0, 0), new Vector3(-18, 0, 0), new Vector3(-28, 0, -10) };
            var truck = Obj("Delivery truck", null, new Vector3(-6, 0, 0));
            // A yaw of -90 degrees turns the truck's forward from +z to -x, toward the second
            // point at x -18.
            truck.transform.rotation = Quaternion.Euler(0, -90, 0);
            truck.AddComponent<Rigidbody>();
            var driver = truck.AddComponent<TruckRouteDriver>();
            driver.route = route;
            driver.farmer = farmer.transform;
            driver.driveOnPlay = false;
            var sales = truck.AddComponent<ChickenTruckSales>();
            sales.farmer = strength;
            // After that turn, the anchor's local -z lies along world +x, which puts it at world
            // (-4.7, 1.1, 0).
            sales.cargoAnchor = Obj("Cargo anchor", truck.transform, new Vector3(0, 1.1f, -1.3f)).transform;
            Prim(PrimitiveType.Cube, "Body", truck.transform, new Vector3(0, 1.1f, 0), new Vector3(2.4f, 1.6f, 5));

            var shop = Obj("Village shop", null, new Vector3(8, 0, 0));
            shop.AddComponent<StrengthShop>().farmer = strength;
            Prim(PrimitiveType.Cube, "Counter", shop.transform, new Vector3(1.6f, .5f, 0), new Vector3(1, 1, 2.5f));
            // The well at x 51 stands on the forest island.
            var well = Obj("Water well", null, new Vector3(51, 0, 5));
            well.AddComponent<WaterWell>();
            Prim(PrimitiveType.Cylinder, "Well wall", well.transform, new Vector3(0, .4f, 0), new Vector3(1.2f, .4f, 1.2f));
            // The house is 4 tall and centred at y 2, so it rests on the ground at y 0.
            Prim(PrimitiveType.Cube, "Farm_House", null, new Vector3(-14, 2, 13), new Vector3(6, 4, 5)).AddComponent<CameraFadeTarget>();
            var save = Obj("Farm save system");
            save.AddComponent<FarmSaveSystem>();

            // Light, sky, grade and clouds.
            var sunObject = Obj("Sun", null, new Vector3(0, 30, 0));
            var sun = sunObject.AddComponent<Light>();
            // The volume gets a new profile with five override types added; nothing here sets
            // their values.
            var grade = Obj("Colour grade").AddComponent<Volume>();
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.Add<ColorAdjustments>();
            profile.Add<WhiteBalance>();
            profile.Add<SplitToning>();
            profile.Add<Bloom>();
            profile.Add<Vignette>();
            grade.sharedProfile = profile;
            // Lighting, atmosphere, shadow drift and scatter all sit on the sun object, and the
            // first two share its one Light.
            var lighting = sunObject.AddComponent<WarmAnimeLighting>();
            lighting.sun = sun;
            lighting.skyMaterial = Mat("Universal Render Pipeline/Unlit", new Color(.4f, .7f, .9f));
            lighting.grade = grade;
            var atmosphere = sunObject.AddComponent<CloudAtmosphere>();
            atmosphere.sun = sun;
            atmosphere.cloudMaterial = soft;
            atmosphere.projectShadows = true;
            sunObject.AddComponent<GroundShadowDrift>();
            var scatter = sunObject.AddComponent<IslandCloudScatter>();
            // The scatter gets each island's renderer and three cloud spheres per island from
            // Clouds.
            scatter.firstIsland = island.GetComponent<Renderer>();
            scatter.secondIsland = forest.GetComponent<Renderer>();
            scatter.firstClouds = Clouds("Main island clouds", 3, soft);
            scatter.secondClouds = Clouds("Forest island clouds", 3, soft);

            var wind = Obj("Decorative wind").AddComponent<DecorativeWind>();
            wind.material = soft;
            wind.anchors = new[] { new Vector3(0, 0, -10), new Vector3(-12, 0, 6), new Vector3(55, 0, 0) };
            Obj("Grass interaction").AddComponent<GrassInteraction>();
            var grass = Obj("Grass");
            var decorations = Obj("Decorations");
            // Tufts go to x -10, -1 and 8 at z -4, -9 and -14, and decorations to x 12, 1 and -10
            // at z 20, 17 and 14, with a rock first and then bushes; each one's base rests on y 0.
            for (int i = 0; i < 3; i++)
            {
                Prim(PrimitiveType.Cube, "Grass tuft", grass.transform, new Vector3(-10 + i * 9, .15f, -4 - i * 5), new Vector3(.3f, .3f, .3f), false);
                Prim(PrimitiveType.Sphere, i == 0 ? "Rock" : "Bush", decorations.transform, new Vector3(12 - i * 11, .3f, 20 - i * 3), new Vector3(1, .6f, 1), false);
            }
            var culling = Obj("Detail distance culling").AddComponent<DetailDistanceCulling>();
            // The culling gets the two holder objects as roots, not the single tufts.
            culling.grassRoots = new[] { grass.transform };
            culling.decorationRoots = new[] { decorations.transform };
            Obj("Mountain horizon").AddComponent<MountainHorizon>();
            var vista = Obj("Background vista").AddComponent<BackgroundVista>();
            // The cloud sea is a child of the vista at its local origin, 400 by 400 and 1 thick.
            vista.cloudLayer = Prim(PrimitiveType.Cube, "Cloud sea", vista.transform, default, new Vector3(400, 1, 400), false).transform;
            vista.skyVillage = Obj("Sky village", vista.transform).transform;
            // The sails sit 8 up inside the sky village, whose transform the vista also gets.
            vista.windmillSails = Prim(PrimitiveType.Cube, "Windmill sails", vista.skyVillage, new Vector3(0, 8, 0), new Vector3(7, .5f, .2f), false).transform;

            Pond(new Vector3(16, 0, 14));

            // The tour: a disabled camera flown along a four-point dolly path.
            var cinematic = Obj("Environment cinematic");
            // The tour camera starts at the first dolly point.
            var tour = Obj("Tour camera", cinematic.transform, new Vector3(-25, 9, -25));
            var tourCamera = tour.AddComponent<Camera>();
            // The camera and listener start disabled, which leaves the Main Camera's as the only
            // enabled ones.
            tourCamera.enabled = false;
            var tourListener = tour.AddComponent<AudioListener>();
            tourListener.enabled = false;
            var dolly = Obj("Dolly path", cinematic.transform).AddComponent<CinematicDollyPath>();
            Vector3[] eyes = { new Vector3(-25, 9, -25), new Vector3(22, 10, -24), new Vector3(44, 12, 12), new Vector3(-12, 9, 26) };
            // The look targets match places built above: the origin where the farmer stands, (0,
            // 0, 9) midway between the pens, the forest island's centre, and the farm house.
            Vector3[] looks = { Vector3.zero, new Vector3(0, 0, 9), new Vector3(55, 0, 0), new Vector3(-14, 2, 13) };
            dolly.points = new Transform[4];
            dolly.lookAt = new Transform[4];
            // Points and targets are children of the dolly object at the origin, so eyes and looks
            // are world positions.
            for (int i = 0; i < 4; i++)
            {
                dolly.points[i] = Obj("Point " + (i + 1), dolly.transform, eyes[i]).transform;
                dolly.lookAt[i] = Obj("Look " + (i + 1), dolly.transform, looks[i]).transform;
            }
            var tourDirector = cinematic.AddComponent<EnvironmentCinematic>();
            tourDirector.tourCamera = tourCamera;
            tourDirector.tourListener = tourListener;
            tourDirector.playerCamera = view;
            // Farmer movement and the follow camera are the behaviours handed over for pausing
            // during the tour.
            tourDirector.pauseDuringTour = new Behaviour[] { movement, follow };
            tourDirector.dollyPath = dolly;

            var grassLayer = Obj("Grass paint layer").AddComponent<GrassPaintLayer>();
            grassLayer.ground = island.transform;
            grassLayer.material = lit;
            var roads = Obj("Road paint layer").AddComponent<RoadPaintLayer>();
            roads.ground = island.transform;
            roads.material = lit;
            // The road layer is given the grass layer, so the grass layer is built first.
            roads.grass = grassLayer;

        }

        /// <summary>
        /// The gate side faces -z: the hinge sits half of size.y in front of the centre and .9 to
        /// the left, the 1.8-wide gate hangs .9 to the hinge's right so it spans from the hinge to
        /// x .9, and the entry point is .8 further out.
        /// </summary>
        static void Pen(string name, ChickenEnclosure.Housing housing, Vector3 at)
        {
            var pen = Obj(name, null, at).AddComponent<ChickenEnclosure>();
            pen.housing = housing;
            pen.entry = Obj("Entry", pen.transform, new Vector3(0, 0, -pen.size.y / 2 - .8f)).transform;
            pen.gateHinge = Obj("Gate hinge", pen.transform, new Vector3(-.9f, 0, -pen.size.y / 2)).transform;
            Prim(PrimitiveType.Cube, "Gate", pen.gateHinge, new Vector3(.9f, .55f, 0), new Vector3(1.8f, 1.1f, .08f), false);
        }

        static void Population(string name, Vector3 at, Transform ground, Transform player, GameObject prefab, bool forest, params Vector3[] meadows)
        {
            var population = Obj(name, null, at).AddComponent<WildChickenPopulation>();
            population.chickenPrefab = prefab;
            population.ground = ground;
            population.player = player;
            population.forestPopulation = forest;
            // maxWild is 4 for a forest group and 6 otherwise.
            population.maxWild = forest ? 4 : 6;
            // Each meadow offset becomes a child transform named Meadow at that local position.
            population.meadows = Array.ConvertAll(meadows, m => Obj("Meadow", population.transform, m).transform);
        }

        /// <summary>
        /// Makes count unit cloud spheres, all at the holder's origin, with the given material
        /// replacing lit; the caller gets only their transforms.
        /// </summary>
        static Transform[] Clouds(string name, int count, Material material)
        {
            var holder = Obj(name).transform;
            var clouds = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                clouds[i] = Part("Cloud " + (i + 1), holder, default, 1);
                clouds[i].GetComponent<Renderer>().sharedMaterial = material;
            }
            return clouds;
        }

        // A pond: bed below the water surface, a safe-cell grid with swim points, a duck, a fish and a sign.
        static void Pond(Vector3 at)
        {
            var pond = Obj("Pond", null, at).transform;
            // The bed is .2 thick and lies .5 below the pond centre, from y -.6 to -.4, under the
            // island top.
            var bed = Prim(PrimitiveType.Cube, "Pond bed", pond, new Vector3(0, -.5f, 0), new Vector3(8, .2f, 6), false);
            // The box collider is gone, so the bed collides through a MeshCollider over its cube
            // mesh.
            bed.AddComponent<MeshCollider>().sharedMesh = bed.GetComponent<MeshFilter>().sharedMesh;
            // The surface is centred .02 up and .02 thick, so it lies just above the island top at
            // y 0.
            var surface = Prim(PrimitiveType.Cube, "Water surface", pond, new Vector3(0, .02f, 0), new Vector3(8, .02f, 6), false);
            surface.GetComponent<Renderer>().sharedMaterial = Mat("Universal Render Pipeline/Unlit", new Color(.3f, .6f, .75f, .8f));
            var water = surface.AddComponent<PondWaterInteraction>();
            water.ground = bed.transform;
            var habitat = pond.gameObject.AddComponent<PondHabitat>();
            // waterHeight matches the surface centre, .02 above the pond's y.
            habitat.waterHeight = at.y + .02f;
            habitat.water = water;
            habitat.width = 19;
            habitat.height = 14;
            // The grid's corner lies 3.6 toward -x and 2.6 toward -z from the pond centre.
            habitat.gridOrigin = at + new Vector3(-3.6f, 0, -2.6f);
            // Cells are stored row by row: cell (x, z) is at index z * 19 + x.
            habitat.safeCells = new bool[habitat.width * habitat.height];
            for (int z = 0; z < habitat.height; z++)
                for (int x = 0; x < habitat.width; x++)
                {
                    // A cell is safe inside an ellipse around cell (9, 6.5): cell (9, 6) gives u
                    // 0, v -.07 and a sum of .005, so it is safe; cell (1, 6) gives u -.84 and a
                    // sum of .71, so it is safe; cell (0, 6) gives u² of .90, so it is unsafe;
                    // corner (0, 0) gives 1.76, so it is unsafe.
                    float u = (x - 9) / 9.5f, v = (z - 6.5f) / 7f;
                    habitat.safeCells[z * habitat.width + x] = u * u + v * v < .85f;
                }
            habitat.swimPoints = new Vector3[8];
            for (int i = 0; i < 8; i++)
                habitat.swimPoints[i] = at + new Vector3(Mathf.Cos(i * Mathf.PI / 4) * 2.6f, 0, Mathf.Sin(i * Mathf.PI / 4) * 1.9f);
            Swimmer("Duck", habitat, new Vector3(-1, 0, 0), true, 11);
            Swimmer("Fish", habitat, new Vector3(1.2f, 0, .5f), false, 23);
            var sign = Obj("Pond sign", pond, new Vector3(-4.6f, 1, -3.4f));
            // Resources.Load returns null when no font of that name is in a Resources folder.
            sign.AddComponent<TextMesh>().font = Resources.Load<Font>("Kalam-Regular");
            sign.AddComponent<PondSignFontBinding>();
        }

        /// <summary>
        /// Head, tail and wings are children of visual, so their offsets and sizes scale with it:
        /// on a duck (.4), the head is .18 across and sits .2 up and .2 forward.
        /// </summary>
        static void Swimmer(string name, PondHabitat habitat, Vector3 at, bool duck, int seed)
        {
            var swimmer = Obj(name, habitat.transform, at).AddComponent<PondSwimmer>();
            swimmer.habitat = habitat;
            swimmer.isDuck = duck;
            swimmer.seed = seed;
            swimmer.visual = Part("Visual", swimmer.transform, default, duck ? .4f : .2f);
            swimmer.head = Part("Head", swimmer.visual, new Vector3(0, .5f, .5f), .45f);
            swimmer.tail = Part("Tail", swimmer.visual, new Vector3(0, .1f, -.55f), .3f);
            swimmer.leftWing = Part("Wing.L", swimmer.visual, new Vector3(-.45f, .1f, 0), .3f);
            swimmer.rightWing = Part("Wing.R", swimmer.visual, new Vector3(.45f, .1f, 0), .3f);
        }
    }
}
