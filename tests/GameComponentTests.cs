/*
 * Drives game components through a frame loop and checks their timed effects, touch routing and
 * device-status UI. Each test builds its objects in code, advances time with Frames, and asserts
 * on volumes, materials, transforms, logs or object lifetimes. The frame counts against settings
 * given in seconds imply about sixty frames per second: 30 frames reach the halfway point of a
 * 1-second fade. Add and Source fill component fields while the object is inactive, so the
 * component sees them when it first wakes. Static settings that a test changes, such as a group
 * priority or a registered user, are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CalmCentral;
using Toys;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameComponentTests : Scene
    {
        /// <summary>
        /// Unity runs Awake and OnEnable on AddComponent only for an active object, so the object
        /// is switched off, the component is added and configured, and then the object's previous
        /// activeSelf is restored. If the object was already inactive, it stays inactive and the
        /// component wakes later.
        /// </summary>
        static T Add<T>(GameObject go, System.Action<T> fields) where T : Component
        {
            bool active = go.activeSelf;
            go.SetActive(false);
            T c = go.AddComponent<T>();
            fields(c);
            go.SetActive(active);
            return c;
        }

        /// <summary>
        /// Builds a named object with an AudioSource holding a fresh clip and a SoundGroup in the
        /// given group. The group comes back through the out parameter, so a test can play and stop
        /// it while reading the volume from the source.
        /// </summary>
        static AudioSource Source(string name, string group, out SoundGroup sound)
        {
            GameObject go = new GameObject(name);
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = new AudioClip();
            sound = Add<SoundGroup>(go, s => s.groupName = group);
            return source;
        }

        [Fact]
        public void SoundGroupsSetVolumesDuckForPriorityAndFade()
        {
            new GameObject("Jobs").AddComponent<TimedJobs>();
            AudioSource music = Source("Music", "music", out SoundGroup musicGroup);
            AudioSource voice = Source("Voice", "voice", out SoundGroup voiceGroup);
            // A new source in the music group starts at 0.8, and setting the group to 0.5 writes
            // straight to the source.
            Assert.Equal(0.8f, music.volume, 4);
            SoundGroup.SetGroupVolume("music", 0.5f);
            Assert.Equal(0.5f, music.volume, 4);

            // The voice group has a priority: while it plays, the others are turned down.
            voiceGroup.Play();
            Assert.True(voice.isPlaying);
            // Ducking scales the group volume rather than replacing it: 0.5 becomes 0.1, a fifth.
            // The second test gets 0.16 from 0.8 by the same factor.
            Assert.Equal(0.1f, music.volume, 4);
            voiceGroup.Stop();
            // After Stop the volume does not jump back: 6 frames later it is still ducked, and by
            // 18 frames it is at 0.5 again.
            Frames(6);
            Assert.Equal(0.1f, music.volume, 4);
            Frames(12);
            Assert.Equal(0.5f, music.volume, 4);
            // A voice line that does not loop stops at its end and hands the priority back.
            voice.clip.length = 0.5f;
            voiceGroup.Play();
            // 90 frames is about 1.5 seconds, well past the 0.5-second clip. The voice must have
            // ended on its own for music to be back at 0.5 without a Stop call.
            Frames(90);
            Assert.Equal(0.5f, music.volume, 4);

            // Moves from 0.5 to 1 over 0.5 seconds. 16 frames is about halfway, hence 0.75 checked
            // to one decimal place, and 32 frames reach the target exactly.
            SoundGroup.InterpolateSetGroupVolume("music", 1f, 0.5f);
            Frames(16);
            Assert.Equal(0.75f, music.volume, 1);
            Frames(16);
            Assert.Equal(1f, music.volume, 4);
            musicGroup.Play();
            // Stops by group name, reaching the source without calling Stop on musicGroup.
            SoundGroup.StopGroup("music");
            Assert.False(music.isPlaying);
        }

        [Fact]
        public void AVoiceLinePlayedTwiceOrPromotedFromWaitingHandsThePriorityBack()
        {
            new GameObject("Jobs").AddComponent<TimedJobs>();
            AudioSource music = Source("Music", "music", out SoundGroup musicGroup);
            AudioSource voice = Source("Voice", "voice", out SoundGroup voiceGroup);
            AudioSource sfx = Source("Sfx", "sfx", out SoundGroup sfxGroup);
            // Both sources loop, so neither ends on its own and only Stop releases them.
            voice.loop = sfx.loop = true;
            SoundGroup.SetGroupVolume("music", 0.8f);
            SoundGroup.SetGroupPriority("sfx", 5);
            try
            {
                // Playing the same voice twice and stopping once must still release the duck: 20
                // frames later music is at its full 0.8, not stuck at 0.16.
                voiceGroup.Play();
                voiceGroup.Play();
                voiceGroup.Stop();
                Frames(20);
                Assert.Equal(0.8f, music.volume, 4);

                // A lower-priority sound waits under the voice, takes over when it stops, then ends.
                voiceGroup.Play();
                // sfx, with priority 5, starts while the voice holds priority. After the voice
                // stops, music stays at 0.16 (0.8 times a fifth) because sfx now does the ducking.
                sfxGroup.Play();
                voiceGroup.Stop();
                Frames(20);
                Assert.Equal(0.16f, music.volume, 4);
                sfxGroup.Stop();
                Frames(20);
                Assert.Equal(0.8f, music.volume, 4);
            }
            finally { SoundGroup.SetGroupPriority("sfx", 0); }
        }

        [Fact]
        public void AJobTerminatedBeforeItsTimeRunsOutDoesNotRun()
        {
            new GameObject("Jobs").AddComponent<TimedJobs>();
            int runs = 0;
            // 0.01 seconds is shorter than one frame, so the job would be due on the first frame.
            // Terminating it before any frame passes must still keep it from running.
            TimedJobs.EnqueueJob("soon", 0.01f, () => runs++);
            Assert.True(TimedJobs.TerminateJob("soon"));
            Frames(2);
            Assert.Equal(0, runs);
        }

        [Fact]
        public void TerminatedJobsDoNotRunAndJobsNeedAnActiveTimedJobs()
        {
            int runs = 0;
            // Enqueued before any TimedJobs exists; the final count of 10 shows this job never
            // runs.
            TimedJobs.EnqueueJob("late", 0.1f, () => runs++);
            TimedJobs jobs = new GameObject("Jobs").AddComponent<TimedJobs>();
            // Two more jobs share the name "late". TerminateJob removes one of them, and runs
            // ending at 10 shows that only the job adding its argument of 10 ran.
            TimedJobs.EnqueueJob("late", 0.1f, () => runs++);
            TimedJobs.EnqueueJob<int>("late", 0.1f, n => runs += n, 10);
            Assert.True(TimedJobs.TerminateJob("late"));
            Frames(10);
            Assert.Equal(10, runs);
            // Returns false once no job of that name is left, here because the surviving one
            // already ran.
            Assert.False(TimedJobs.TerminateJob("late"));
        }

        [Fact]
        public void ColorFadeShowsAndHidesItsObject()
        {
            GameObject glow = new GameObject("Glow");
            Renderer r = glow.AddComponent<MeshRenderer>();
            // The fade goes from clear to red over 1 second. Right after Add the component has
            // hidden both the object and the renderer, so a fade starts from an invisible state.
            ColorFadeInOut fade = Add<ColorFadeInOut>(glow, f => { f.renderers = new[] { r }; f.start = Color.clear; f.end = Color.red; f.fadeTime = 1f; });
            Assert.False(glow.activeSelf);
            Assert.False(r.enabled);

            // FadeIn reactivates the object and the renderer at once, before any frame passes.
            fade.FadeIn();
            Assert.True(glow.activeSelf && r.enabled);
            Frames(30);
            // 30 frames of a 1-second fade give red 0.5. 31 more frames pass 1 second, where the
            // colour is exactly red and IsFadedIn is true.
            Assert.Equal(0.5f, r.material.color.r, 2);
            Frames(31);
            Assert.True(fade.IsFadedIn);
            Assert.Equal(Color.red, r.material.color);

            fade.FadeOut();
            // Once the 1-second fade-out is done, the object and renderer are switched off again,
            // as they were before FadeIn.
            Frames(61);
            Assert.False(glow.activeSelf);
            Assert.False(r.enabled);
        }

        [Fact]
        public void TransformEffectsWorkOverTheFrameLoop()
        {
            // Camera.main finds cameras by the MainCamera tag.
            GameObject cam = new GameObject("Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 0, -10);

            GameObject spawned = new GameObject("Spawned");
            spawned.AddComponent<ScaleUpOnSpawn>();
            GameObject board = new GameObject("Board");
            board.transform.position = new Vector3(0, 5, 0);
            board.AddComponent<MeshRenderer>();
            board.AddComponent<CameraFacingBillboard>();
            HoverEffect hover = Add<HoverEffect>(new GameObject("Hover"), h => { h.movementVector = new Vector3(0.5f, 0, 0); h.movementSpeed = new Vector3(3, 0, 0); });

            GameObject parent = new GameObject("Parent");
            parent.transform.position = new Vector3(1, 2, 3);
            GameObject child = new GameObject("Child");
            child.transform.parent = parent.transform;
            child.transform.position = new Vector3(4, 4, 4);
            // The parent is at (1,2,3) and the child at world (4,4,4). Resetting the parent must
            // leave the child's world position unchanged.
            parent.AddComponent<ResetTransformZero>();

            Frames(30);
            // Scale grows over about 1 second: 30 frames give about 0.5, and after 61 frames it is
            // exactly one and the component has removed itself.
            Assert.Equal(0.5f, spawned.transform.localScale.x, 1);
            // The board sits 5 units above the camera, yet its forward is exactly (0,0,-1). So it
            // takes a direction from the camera rather than pointing at the camera's position.
            Assert.Equal(new Vector3(0, 0, -1), board.transform.forward);
            // Only bounds are checked here: the hover has moved off zero in y and stayed within
            // half a unit.
            Assert.InRange(hover.transform.position.y, -0.5f, 0.5f);
            Assert.NotEqual(0f, hover.transform.position.y);
            Assert.Equal(Vector3.zero, parent.transform.position);
            Assert.Equal(new Vector3(4, 4, 4), child.transform.position);
            // ResetTransformZero acts once and is already gone after 30 frames.
            Assert.Null(parent.GetComponent<ResetTransformZero>());
            Frames(31);
            Assert.Equal(Vector3.one, spawned.transform.localScale);
            Assert.Null(spawned.GetComponent<ScaleUpOnSpawn>());
        }

        [Fact]
        public void MaterialAndMeshEffectsSwapAndReturn()
        {
            // Materials made with a null shader serve only as distinct identities for Assert.Same.
            Material body = new Material((Shader)null), open = new Material((Shader)null), closed = new Material((Shader)null);
            GameObject face = new GameObject("Face");
            Renderer eyes = face.AddComponent<MeshRenderer>();
            eyes.sharedMaterials = new[] { body, open };
            // Min equals max, so blinks come every 0.5 seconds exactly. Each blink replaces only
            // slot 1 of the shared materials with the closed material.
            Add<CharacterBlinking>(face, b => { b.eyeRenderer = eyes; b.eyeMaterialIndex = 1; b.closedEyesMaterial = closed; b.timeBetweenBlinkMin = b.timeBetweenBlinkMax = 0.5f; });

            Material a = new Material((Shader)null), b2 = new Material((Shader)null);
            GameObject skin = new GameObject("Skin");
            // The SkinnedMeshRenderer is on a child of skin, where ChangeMaterialHelper sits.
            // original keeps the starting material for the AbortChanging check.
            SkinnedMeshRenderer skinned = new GameObject("Model").AddComponent<SkinnedMeshRenderer>();
            skinned.transform.parent = skin.transform;
            Material original = skinned.sharedMaterial;
            ChangeMaterialHelper change = Add<ChangeMaterialHelper>(skin, c => { c.otherMaterials = new[] { a, b2 }; c.changeTime = 0.5f; c.autoStartChanging = true; });

            GameObject rock = new GameObject("Rock");
            rock.AddComponent<MeshRenderer>();
            Mesh rockMesh = new Mesh(), broken = new Mesh();
            rock.AddComponent<MeshFilter>().mesh = rockMesh;
            // autoReset with an autoResetTime of 1 puts the first mesh back about 1 second after
            // ChangeMesh.
            ChangeMeshHelper mesh = Add<ChangeMeshHelper>(rock, m => { m.replaceMesh = broken; m.replaceMaterials = new[] { a }; m.autoReset = true; m.autoResetTime = 1f; });

            GameObject sparks = new GameObject("Sparks");
            sparks.AddComponent<ParticleSystem>();
            sparks.AddComponent<ParticleSortingLayer>();

            UnityEngine.UI.Image icon = new GameObject("Icon", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
            // Set fills iconImage inside Add, so the field is in place before the component wakes.
            Add<PulsateNotificationIcon>(icon.gameObject, p => Set(p, "iconImage", icon));

            Frames(1);
            // With autoStartChanging, the first of otherMaterials is already applied after one
            // frame.
            Assert.Same(a, skinned.sharedMaterial);
            Assert.Equal("Particles", sparks.renderer.sortingLayerName);
            mesh.ChangeMesh();
            Assert.Same(broken, rock.GetComponent<MeshFilter>().mesh);
            // After 32 frames in all, more than 0.5 seconds have passed: the eyes are closed, slot
            // 0 is untouched, and the skinned renderer shows the second material.
            Frames(31);
            Assert.Same(closed, eyes.sharedMaterials[1]);
            Assert.Same(body, eyes.sharedMaterials[0]);
            Assert.Same(b2, skinned.sharedMaterial);
            change.AbortChanging();
            // Abort restores the material captured at the start, not the last one in the list.
            Assert.Same(original, skinned.sharedMaterial);
            Frames(13);
            // 13 frames later the eyes are open again, so a blink ends within about a quarter
            // second.
            Assert.Same(open, eyes.sharedMaterials[1]);
            // Alpha maps cos(Time.time) from -1..1 onto 0..1 and then into 0.4..0.7; for example,
            // cos = 0 gives 0.55. Red stays 1, so only alpha pulses.
            Assert.Equal(Mathf.Lerp(0.4f, 0.7f, (Mathf.Cos(Time.time) + 1f) * 0.5f), icon.color.a, 4);
            Assert.Equal(1f, icon.color.r);
            Frames(20);
            // 64 frames have passed since ChangeMesh, more than the 1-second autoResetTime, so the
            // original mesh is back.
            Assert.Same(rockMesh, rock.GetComponent<MeshFilter>().mesh);
        }

        [Fact]
        public void ObjectsAreDestroyedAfterTheirTime()
        {
            GameObject shot = new GameObject("Shot");
            Add<DestroyMeAfterTime>(shot, d => d.lifeTime = 0.5f);
            GameObject bubble = new GameObject("Bubble");
            Add<DestroyGameObjAfterTime>(bubble, d => d.destroyTime = 1f);
            // A destroyed Unity object converts to false. The 0.5-second shot is alive at 29
            // frames and gone by 31; the 1-second bubble survives 31 frames and is gone by 62.
            Frames(29);
            Assert.True(shot);
            Frames(2);
            Assert.False(shot);
            Assert.True(bubble);
            Frames(31);
            Assert.False(bubble);
        }

        /// <summary>
        /// Records each toy type read and consumes the event. The com callbacks do nothing, because
        /// an instance is only needed as a registered user that sends a broadcast.
        /// </summary>
        class ToyReader : IToyEventReceiver, IComChannelListener
        {
            public readonly List<ToyType> Read = new List<ToyType>();
            public string ReceiverName { get { return "test"; } }
            public void OnToyRead(ToyEventData d, out bool consume) { Read.Add(d.type); consume = true; }
            public void OnComMessageReceived(ComChannel ch, ComUser from, int id, object[] args) { }
            public void OnComMessageReceived(ComChannel ch, ComUser from, string name, object[] args) { }
        }

        [Fact]
        public void DebugToysAreRegisteredSoTheirScanIsRecognised()
        {
            // ToyEntry is a non-public nested type, so the array is built through reflection and
            // set into the private toyEntries field before the component wakes.
            Type entry = typeof(LoadDebugToys).GetNestedType("ToyEntry", BindingFlags.NonPublic);
            Array entries = Array.CreateInstance(entry, 2);
            for (int i = 0; i < 2; i++)
            {
                object e = Activator.CreateInstance(entry);
                // Both entries carry the same code with different types; the log shows 0x666 as
                // 1638, the same number in decimal.
                Set(e, "toyType", i == 0 ? ToyType.PUNK : ToyType.MIMI);
                Set(e, "toyCode", 0x666);
                entries.SetValue(e, i);
            }
            Add<LoadDebugToys>(new GameObject("DebugToys"), d => Set(d, "toyEntries", entries));
            ToyReader reader = new ToyReader();
            ToyEventManager.SubscribeReadEvents(reader);
            ComUser scanner = Communicator.RegisterUser("DebugScanner", reader);
            try
            {
                Frames(1);
                // The duplicate code fails to register for the second entry, so the code stays
                // bound to the first entry's type.
                Assert.Contains("Unable to register toy code [1638] as a [MIMI].", Log);
                // A scan of that code on the NFC channel yields exactly one read, of the first
                // entry's type.
                Communicator.FindOrCreateChannel("NFC").Broadcast(scanner, 1, 0x666u, "QQQQQQ");
                Frames(1);
                Assert.Equal(new[] { ToyType.PUNK }, reader.Read);
            }
            finally { ToyEventManager.UnsubscribeReadEvents(reader); Communicator.UnregisterUser(scanner); }
        }

        /// <summary>
        /// Logs every callback, and accepts each interaction by returning true from
        /// OnBeginInteraction.
        /// </summary>
        class Grab : InteractableObject
        {
            public readonly List<string> Heard = new List<string>();
            public override bool OnBeginInteraction(Vector3 p) { Heard.Add("begin"); return true; }
            public override void OnDragInteraction(Vector3 p) { Heard.Add("drag"); }
            public override void OnEndInteraction(bool endAtObject, Vector3 p) { Heard.Add("end " + endAtObject); }
        }

        /// <summary>
        /// Holds the pointer down at each point for one frame, then releases it at the last point
        /// on a further frame. One point makes a tap, more make a drag, and the path needs at least
        /// one point.
        /// </summary>
        static void Touch(params (float x, float y)[] path)
        {
            foreach ((float x, float y) in path) { Input.FeedPointer(new Vector3(x, y), true); Frames(1); }
            Input.FeedPointer(new Vector3(path[path.Length - 1].x, path[path.Length - 1].y), false);
            Frames(1);
        }

        /// <summary>
        /// Places a camera 10 units behind x with the given depth and a TouchCamera. The target in
        /// front of it has a collider and Rigidbody, so touches can hit it.
        /// </summary>
        static T Seen<T>(string name, float x, float depth) where T : Component
        {
            GameObject cam = new GameObject(name + "Camera");
            cam.transform.position = new Vector3(x, 0, -10);
            cam.AddComponent<Camera>().depth = depth;
            cam.AddComponent<TouchCamera>();
            GameObject target = new GameObject(name);
            target.transform.position = new Vector3(x, 0, 0);
            target.AddComponent<SphereCollider>();
            target.AddComponent<Rigidbody>();
            return target.AddComponent<T>();
        }

        [Fact]
        public void TouchGoesToTheHighestDepthCameraThatTakesItUnlessOverUI()
        {
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            GameObject panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(canvas.transform);
            panel.transform.localPosition = new Vector3(640, 360, 0);
            // The first touch at (640, 360) meets this panel, and Grab hearing nothing shows the
            // panel keeps the touch from reaching the cameras.
            RaycastAgainstRect blocker = panel.AddComponent<RaycastAgainstRect>();
            GameObject pop = new GameObject("Pop");
            FishBubble bubble = Seen<FishBubble>("Bubble", 100, 0);
            bubble.popParticleEffect = pop;
            // Grab's camera has depth 1, above the bubble camera's 0, so Grab is offered a touch
            // first.
            Grab grab = Seen<Grab>("Grab", 0, 1);
            Frames(1);

            Touch((640, 360));
            Assert.Empty(grab.Heard);
            blocker.enabled = false;
            Touch((640, 360), (650, 360));
            // A two-point drag gives begin, one drag and an end reporting that it finished over
            // the object. The bubble survives because Grab took the touch.
            Assert.Equal(new[] { "begin", "drag", "end True" }, grab.Heard);
            Assert.True(bubble);

            // A disabled interactable lets the ray through; the next camera's bubble pops.
            grab.enabled = false;
            // With Grab disabled, the touch falls through to the depth-0 camera and the bubble
            // pops. It is destroyed, and an instance of popParticleEffect appears under Unity's
            // "(Clone)" name.
            Touch((640, 360));
            Assert.False(bubble);
            Assert.NotNull(GameObject.Find("Pop(Clone)"));
        }
    }
}

namespace Tests
{
    public class DeviceStatusTests : BleScene
    {
        [Fact]
        public void InputWarningShowsWithoutAConnectedDeviceAndRechecksOnEvents()
        {
            GameObject window = null;
            Devices("9 reader 80 0.5");
            // Switched off for the test and restored in finally, since it is a static setting.
            Debug.isDebugBuild = false;
            try
            {
                Start(RuntimePlatform.WindowsPlayer, () =>
                {
                    window = new GameObject("Window");
                    window.SetActive(false);
                    GameObject go = new GameObject("DeviceInputWarning");
                    go.SetActive(false);
                    DeviceInputWarning warning = go.AddComponent<DeviceInputWarning>();
                    warning.window = window;
                    warning.enableOnNonMobile = warning.disableOnNonMobile = new GameObject[0];
                    go.SetActive(true);
                });
                // 70 frames let the reader connect; the warning has then hidden both the window
                // and the cursor.
                Frames(70);
                Assert.Contains("Connected to device: 9", Log);
                Assert.False(window.activeSelf || Screen.showCursor);
                RenroFen.BLEDevice reader = RenroFen.BLE.GetDeviceList()[0];
                // Disconnecting shows the window and cursor within one frame, and reconnecting
                // hides the window again.
                reader.Disconnect();
                Frames(1);
                Assert.True(window.activeSelf && Screen.showCursor);
                reader.Connect();
                Frames(1);
                Assert.False(window.activeSelf);

                // Shown by something else, the window goes once a tag read makes it look again.
                window.SetActive(true);
                // With the window shown from outside, a tag broadcast on the NFC channel from the
                // user named Test makes the warning check again and hide it.
                CalmCentral.Communicator.FindOrCreateChannel("NFC").Broadcast(CalmCentral.Communicator.FindUserByName("Test"), 1, 7u, "QQQQQQ");
                Frames(1);
                Assert.False(window.activeSelf);
            }
            finally { Debug.isDebugBuild = true; }
        }

        [Fact]
        public void InputWarningKeepsTheMobileUIOnAMobilePlatform()
        {
            GameObject desktopOnly = null, mobileOnly = null;
            Devices("9 reader 80 0.5");
            Start(RuntimePlatform.Android, () =>
            {
                desktopOnly = new GameObject("DesktopHint");
                desktopOnly.SetActive(false);
                mobileOnly = new GameObject("MobileHint");
                GameObject go = new GameObject("DeviceInputWarning");
                go.SetActive(false);
                DeviceInputWarning warning = go.AddComponent<DeviceInputWarning>();
                warning.window = new GameObject("Window");
                warning.enableOnNonMobile = new[] { desktopOnly };
                warning.disableOnNonMobile = new[] { mobileOnly };
                go.SetActive(true);
            });
            // On Android neither list is applied: desktopOnly stays off and mobileOnly stays on.
            Assert.False(desktopOnly.activeSelf);
            Assert.True(mobileOnly.activeSelf);
        }

        [Fact]
        public void StatusIconSlidesInWhenAReaderConnectsAndAgainWhenItGoes()
        {
            Sprite on = new Sprite(), off = new Sprite();
            GameObject bar = null;
            Devices("9 reader 80 0.5");
            Start(RuntimePlatform.WindowsPlayer, () =>
            {
                GameObject prefabs = new GameObject("Prefabs");
                // The prefab sits under an inactive parent, so its DeviceStatusIcon does not start
                // while it serves only as a template.
                prefabs.SetActive(false);
                GameObject icon = new GameObject("StatusIcon", typeof(RectTransform));
                icon.transform.SetParent(prefabs.transform);
                icon.AddComponent<UnityEngine.UI.Image>();
                icon.AddComponent<DeviceStatusIcon>();
                bar = new GameObject("StatusBar", typeof(RectTransform));
                DeviceEvents events = bar.AddComponent<DeviceEvents>();
                events.statusIconPrefab = icon;
                events.deviceSprites = new[] { new DeviceEvents.DeviceSprites { deviceType = RenroFen.BLEDeviceType.RalvonexReader, connectedSprite = on, disconnectedSprite = off } };
            });
            Frames(70);
            Assert.Contains("Connected to device: 9", Log);
            // 60 more frames let the first icon settle at anchored position zero with the
            // connected sprite.
            Frames(60);
            DeviceStatusIcon connected = bar.GetComponentInChildren<DeviceStatusIcon>();
            Assert.Same(on, connected.GetComponent<UnityEngine.UI.Image>().sprite);
            Assert.Equal(Vector2.zero, ((RectTransform)connected.transform).anchoredPosition);

            RenroFen.BLE.GetDeviceList()[0].Disconnect();
            Frames(1);
            // A disconnect adds a second icon, at index 1, with the disconnected sprite. One frame
            // in, it is still below its rest position, between -120 and -1.
            DeviceStatusIcon gone = bar.GetComponentsInChildren<DeviceStatusIcon>()[1];
            Assert.Same(off, gone.GetComponent<UnityEngine.UI.Image>().sprite);
            Assert.InRange(((RectTransform)gone.transform).anchoredPosition.y, -120f, -1f);
            // After 310 more frames, about five seconds, both icons have been destroyed.
            Frames(310);
            Assert.False(connected);
            Assert.False(gone);
        }
    }
}
