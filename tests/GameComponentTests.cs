using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameComponentTests : Scene
    {
        static T Add<T>(GameObject go, System.Action<T> fields) where T : Component
        {
            bool active = go.activeSelf;
            go.SetActive(false);
            T c = go.AddComponent<T>();
            fields(c);
            go.SetActive(active);
            return c;
        }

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
            Assert.Equal(0.8f, music.volume, 4);
            SoundGroup.SetGroupVolume("music", 0.5f);
            Assert.Equal(0.5f, music.volume, 4);

            // The voice group has a priority: while it plays, the others are turned down.
            voiceGroup.Play();
            Assert.True(voice.isPlaying);
            Assert.Equal(0.1f, music.volume, 4);
            voiceGroup.Stop();
            Frames(6);
            Assert.Equal(0.1f, music.volume, 4);
            Frames(12);
            Assert.Equal(0.5f, music.volume, 4);

            SoundGroup.InterpolateSetGroupVolume("music", 1f, 0.5f);
            Frames(16);
            Assert.Equal(0.75f, music.volume, 1);
            Frames(16);
            Assert.Equal(1f, music.volume, 4);
            musicGroup.Play();
            SoundGroup.StopGroup("music");
            Assert.False(music.isPlaying);
        }

        [Fact]
        public void TerminatedJobsDoNotRunAndJobsNeedAnActiveTimedJobs()
        {
            int runs = 0;
            TimedJobs.EnqueueJob("late", 0.1f, () => runs++);
            TimedJobs jobs = new GameObject("Jobs").AddComponent<TimedJobs>();
            TimedJobs.EnqueueJob("late", 0.1f, () => runs++);
            TimedJobs.EnqueueJob<int>("late", 0.1f, n => runs += n, 10);
            Assert.True(TimedJobs.TerminateJob("late"));
            Frames(10);
            Assert.Equal(10, runs);
            Assert.False(TimedJobs.TerminateJob("late"));
        }

        [Fact]
        public void ColorFadeShowsAndHidesItsObject()
        {
            GameObject glow = new GameObject("Glow");
            Renderer r = glow.AddComponent<MeshRenderer>();
            ColorFadeInOut fade = Add<ColorFadeInOut>(glow, f => { f.renderers = new[] { r }; f.start = Color.clear; f.end = Color.red; f.fadeTime = 1f; });
            Assert.False(glow.activeSelf);
            Assert.False(r.enabled);

            fade.FadeIn();
            Assert.True(glow.activeSelf && r.enabled);
            Frames(30);
            Assert.Equal(0.5f, r.material.color.r, 2);
            Frames(31);
            Assert.True(fade.IsFadedIn);
            Assert.Equal(Color.red, r.material.color);

            fade.FadeOut();
            Frames(61);
            Assert.False(glow.activeSelf);
            Assert.False(r.enabled);
        }

        [Fact]
        public void TransformEffectsWorkOverTheFrameLoop()
        {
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
            parent.AddComponent<ResetTransformZero>();

            Frames(30);
            Assert.Equal(0.5f, spawned.transform.localScale.x, 1);
            Assert.Equal(new Vector3(0, 0, -1), board.transform.forward);
            Assert.InRange(hover.transform.position.y, -0.5f, 0.5f);
            Assert.NotEqual(0f, hover.transform.position.y);
            Assert.Equal(Vector3.zero, parent.transform.position);
            Assert.Equal(new Vector3(4, 4, 4), child.transform.position);
            Assert.Null(parent.GetComponent<ResetTransformZero>());
            Frames(31);
            Assert.Equal(Vector3.one, spawned.transform.localScale);
            Assert.Null(spawned.GetComponent<ScaleUpOnSpawn>());
        }

        [Fact]
        public void MaterialAndMeshEffectsSwapAndReturn()
        {
            Material body = new Material((Shader)null), open = new Material((Shader)null), closed = new Material((Shader)null);
            GameObject face = new GameObject("Face");
            Renderer eyes = face.AddComponent<MeshRenderer>();
            eyes.sharedMaterials = new[] { body, open };
            Add<CharacterBlinking>(face, b => { b.eyeRenderer = eyes; b.eyeMaterialIndex = 1; b.closedEyesMaterial = closed; b.timeBetweenBlinkMin = b.timeBetweenBlinkMax = 0.5f; });

            Material a = new Material((Shader)null), b2 = new Material((Shader)null);
            GameObject skin = new GameObject("Skin");
            SkinnedMeshRenderer skinned = new GameObject("Model").AddComponent<SkinnedMeshRenderer>();
            skinned.transform.parent = skin.transform;
            Material original = skinned.sharedMaterial;
            ChangeMaterialHelper change = Add<ChangeMaterialHelper>(skin, c => { c.otherMaterials = new[] { a, b2 }; c.changeTime = 0.5f; c.autoStartChanging = true; });

            GameObject rock = new GameObject("Rock");
            rock.AddComponent<MeshRenderer>();
            Mesh rockMesh = new Mesh(), broken = new Mesh();
            rock.AddComponent<MeshFilter>().mesh = rockMesh;
            ChangeMeshHelper mesh = Add<ChangeMeshHelper>(rock, m => { m.replaceMesh = broken; m.replaceMaterials = new[] { a }; m.autoReset = true; m.autoResetTime = 1f; });

            GameObject sparks = new GameObject("Sparks");
            sparks.AddComponent<ParticleSystem>();
            sparks.AddComponent<ParticleSortingLayer>();

            Frames(1);
            Assert.Same(a, skinned.sharedMaterial);
            Assert.Equal("Particles", sparks.renderer.sortingLayerName);
            mesh.ChangeMesh();
            Assert.Same(broken, rock.GetComponent<MeshFilter>().mesh);
            Frames(31);
            Assert.Same(closed, eyes.sharedMaterials[1]);
            Assert.Same(body, eyes.sharedMaterials[0]);
            Assert.Same(b2, skinned.sharedMaterial);
            change.AbortChanging();
            Assert.Same(original, skinned.sharedMaterial);
            Frames(13);
            Assert.Same(open, eyes.sharedMaterials[1]);
            Frames(20);
            Assert.Same(rockMesh, rock.GetComponent<MeshFilter>().mesh);
        }

        [Fact]
        public void ObjectsAreDestroyedAfterTheirTime()
        {
            GameObject shot = new GameObject("Shot");
            Add<DestroyMeAfterTime>(shot, d => d.lifeTime = 0.5f);
            GameObject bubble = new GameObject("Bubble");
            Add<DestroyGameObjAfterTime>(bubble, d => d.destroyTime = 1f);
            Frames(29);
            Assert.True(shot);
            Frames(2);
            Assert.False(shot);
            Assert.True(bubble);
            Frames(31);
            Assert.False(bubble);
        }
    }
}
