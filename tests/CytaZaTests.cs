/*
 * Runs CytaZa scripts end to end. Each test builds script text from the Node, Call and Stage
 * helpers, loads it into a ScriptComponent or ScriptActivator through Holder, advances frames, and
 * compares what the nodes print, as gathered in Log. Stages, library variables and functions,
 * engine and actor events, channels, reflection nodes, the ReferenceDB, expressions, defines, and
 * reading and writing script text are covered, mostly through values traced by hand in the
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using CytaZa;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CytaZaTests : Scene
    {
        /// <summary>
        /// Builds a method-call node. reflectionType and methodName pick the static method,
        /// onFinished names the node run next, and any extra strings are further properties such as
        /// 'param-a':var(base).
        /// </summary>
        static string Call(int id, string type, string method, int next, params string[] args)
        {
            return Node(id, "ReflectionCallMethodScriptAction", new[] { "'reflectionType':'" + type + "'", "'methodName':'" + method + "'", "'onFinished':'" + next + "'" }.Concat(args).ToArray());
        }

        /// <summary>
        /// Node 1 of every stage is the entry event that fires node 2, so bodies number their nodes
        /// from 2. Header text such as a localvar goes before it.
        /// </summary>
        static string Stage(int index, string body, string header = "")
        {
            return "<stage index=" + index + " name=\"S" + index + "\">\n" + header + Node(1, "StageEntrypointScriptEvent", "'onEvent':'2'") + body + "</stage>\n";
        }

        /// <summary>
        /// Shared by TwoStages and the function tests: base feeds Max and Bigger, and greeting is
        /// what stage 1 logs.
        /// </summary>
        const string Library = "<library>\n<variable name=\"base\" type=\"float\" public=\"1\" value=2.5>\n" +
                               "<variable name=\"greeting\" type=\"string\" public=\"1\" value=\"Hello\">\n</library>\n";

        /// <summary>
        /// Stage 0 logs Max(2.5, 4) = 4 and exits, after which stage 1 logs "Hello". The guid is
        /// the one Write and the ScriptSetVariable test use.
        /// </summary>
        static readonly string TwoStages = "<script guid=6f1c2a52-0d5e-4c1b-9a51-3f4a8e0b7c11>\n" + Library +
            Stage(0, Call(2, "UnityEngine.Mathf", "Max(float,float)", 3, "'param-a':var(base)", "'param-b':(float)4") +
                     Call(3, "UnityEngine.Debug", "Log(object)", 4, "'param-message':link(2:result)") + Node(4, "StageExitScriptAction")) +
            Stage(1, Call(2, "UnityEngine.Debug", "Log(object)", 3, "'param-message':var(greeting)") + Node(3, "StageExitScriptAction")) +
            "</script>\n";

        /// <summary>
        /// Returns y = Max(x, 10). The entry fires 3, which takes x from node 2's output; 4 stores
        /// the result as the return value y; and 5 exits without waiting a frame. So Bigger(2.5) is
        /// 10 and Bigger(42) is 42.
        /// </summary>
        static readonly string Bigger = "<function name=\"Bigger\" public=\"1\">\n" + Node(1, "FunctionEntryScriptEvent", "'onEvent':'3'") +
            Node(2, "FuncFloatParamScriptNode", "'name':'x'") +
            Call(3, "UnityEngine.Mathf", "Max(float,float)", 4, "'param-a':link(2:output)", "'param-b':(float)10") +
            Node(4, "FuncFloatReturnScriptAction", "'name':'y'", "'input':link(3:result)", "'onFinished':'5'") +
            Node(5, "FunctionExitScriptAction", "'waitOneFrame':false") + "</function>\n";

        /// <summary>
        /// The GameObject is configured while inactive, so the script and any overrides are set
        /// before the holder starts on SetActive(true).
        /// </summary>
        static T Holder<T>(string text, Action<T> configure = null) where T : ScriptHolder
        {
            GameObject go = new GameObject("holder");
            go.SetActive(false);
            T holder = go.AddComponent<T>();
            Set(holder, "script", new ScriptBrowser { scriptAsset = new TextAsset(text) { name = "test" } });
            configure?.Invoke(holder);
            go.SetActive(true);
            return holder;
        }

        [Fact]
        public void ScriptComponentRunsStagesAlongLinksAndDeactivates()
        {
            ScriptComponent component = Holder<ScriptComponent>(TwoStages);
            Assert.True(component.Script.IsActive);
            // Three frames run both stages. After the last stage exits, the script is expected to
            // be inactive and the component disabled.
            Frames(3);
            Assert.Equal(new[] { "4", "Hello" }, Log);
            Assert.False(component.Script.IsActive);
            Assert.False(component.enabled);
        }

        [Fact]
        public void LibraryFunctionReturnsItsResult()
        {
            string text = "<script>\n" + Library.Replace("</library>", Bigger + "</library>") +
                Stage(0, Node(2, "ScriptFunctionNode", "'function':'Bigger'", "'param-x':var(base)", "'onFinished':'3'") +
                         Call(3, "UnityEngine.Debug", "Log(object)", 4, "'param-message':link(2:return-y)") + Node(4, "StageExitScriptAction")) + "</script>\n";
            Holder<ScriptComponent>(text);
            Frames(3);
            // Bigger(base) = Max(2.5, 10) = 10.
            Assert.Equal(new[] { "10" }, Log);
        }

        [Fact]
        public void FunctionNodeRunsTheReimportedFunctionWithItsInputs()
        {
            string text = "<script>\n" + Library.Replace("</library>", Bigger + "</library>") +
                Stage(0, Node(2, "ScriptFunctionNode", "'function':'Bigger'", "'param-x':var(base)", "'onFinished':'3'") +
                         Call(3, "UnityEngine.Debug", "Log(object)", 4, "'param-message':link(2:return-y)") + Node(4, "StageExitScriptAction")) + "</script>\n";
            ScriptActivator activator = Holder<ScriptActivator>(text);
            Frames(3);
            // Drops the "10" of the first run.
            Log.Clear();
            activator.Script.Library.FindVariable("base").SetValue(20f);
            // base is now 20 and the library is reimported, so the rerun started by Activate
            // should log Bigger(20) = 20 rather than 10.
            activator.Script.OnLibraryReimport(activator.Script.Library);
            activator.Activate();
            Frames(3);
            Assert.Equal(new[] { "20" }, Log);
        }

        [Fact]
        public void DefineExpressionsHonourGroupsNegationAndPrecedence()
        {
            Assert.False(ScriptDefines.EvaluteExpression("!UNITY_STANDALONE"));
            Assert.True(ScriptDefines.EvaluteExpression("(UNITY_STANDALONE) && (!UNITY_EDITOR)"));
            // && binds tighter than ||, so (false && UNITY_IOS) || true is true. Read the other
            // way, UNITY_EDITOR && (UNITY_IOS || true) would be false.
            Assert.True(ScriptDefines.EvaluteExpression("UNITY_EDITOR && UNITY_IOS || UNITY_STANDALONE"));
        }

        [Fact]
        public void ActivatorNavigatesAndRestartsWithStageDefaults()
        {
            // Logs n, sets n = Max(n, 7), logs it again and navigates to stage 3, which this
            // script does not define. Each run should start again from the localvar default,
            // giving 1 and 7 twice.
            string text = "<script>\n" + Stage(0,
                Call(2, "UnityEngine.Debug", "Log(object)", 3, "'param-message':var(n)") +
                Call(3, "UnityEngine.Mathf", "Max(float,float)", 4, "'param-a':var(n)", "'param-b':(float)7", "'result':var(n)") +
                Call(4, "UnityEngine.Debug", "Log(object)", 5, "'param-message':var(n)") +
                Node(5, "NavigateStageScriptAction", "'stageIndex':3"), "<localvar name=\"n\" type=\"float\" value=1>\n") + "</script>\n";
            ScriptActivator activator = Holder<ScriptActivator>(text);
            Frames(3);
            Assert.False(activator.Script.IsActive);
            activator.Activate();
            Frames(3);
            Assert.Equal(new[] { "1", "7", "1", "7" }, Log);
        }

        [Fact]
        public void ReflectionNodesGetAndSetStaticPropertiesAndObjectFields()
        {
            // Sets Time.timeScale to 0.5 and reads it back. It then writes that value into y of
            // the Vector3 parsed from '1,2,3', reads that y and logs "0.5".
            string text = "<script>\n" + Stage(0,
                Node(2, "ReflectionSetPropertyScriptAction", "'reflectionType':'UnityEngine.Time'", "'propertyName':'timeScale'", "'input':(float)0.5", "'onFinished':'3'") +
                Node(3, "ReflectionGetPropertyScriptAction", "'reflectionType':'UnityEngine.Time'", "'propertyName':'timeScale'", "'onFinished':'4'") +
                Node(4, "ReflectionSetFieldScriptAction", "'reflectionType':'UnityEngine.Vector3'", "'obj':'1,2,3'", "'fieldName':'y'", "'input':link(3:result)", "'onFinished':'5'") +
                Node(5, "ReflectionGetFieldScriptAction", "'reflectionType':'UnityEngine.Vector3'", "'obj':link(4:result)", "'fieldName':'y'", "'onFinished':'6'") +
                Call(6, "UnityEngine.Debug", "Log(object)", 7, "'param-message':link(5:result)") + Node(7, "StageExitScriptAction")) + "</script>\n";
            Holder<ScriptComponent>(text);
            Frames(2);
            // Time.timeScale is static, so it is put back before the assert can fail and leave it
            // at 0.5 for other tests.
            Time.timeScale = 1f;
            Assert.Equal(new[] { "0.5" }, Log);
        }

        /// <summary>An event node whose event logs the text (or the output port named by link).</summary>
        static string On(int id, string type, string message)
        {
            // Each use takes two ids, the event and its log call, which is why callers step by
            // two.
            return Node(id, type, "'onEvent':'" + (id + 1) + "'") + Call(id + 1, "UnityEngine.Debug", "Log(object)", 0, "'param-message':" + message);
        }

        [Fact]
        public void ComponentForwardsEngineMessagesToTheStageEvents()
        {
            string text = "<script>\n" + Stage(0, Call(2, "UnityEngine.Debug", "Log(object)", 0, "'param-message':'entry'") +
                On(3, "OnUnityAwakeScriptEvent", "'awake'") + On(5, "OnUnityStartScriptEvent", "'start'") +
                On(7, "OnUnityFixedUpdateScriptEvent", "'fixed'") + On(9, "OnUnityUpdateScriptEvent", "link(9:deltaTime)") +
                On(11, "OnUnityLateUpdateScriptEvent", "'late'") + On(13, "OnUnityApplicationPauseScriptEvent", "link(13:pauseStatus)") +
                On(15, "OnUnityLevelWasLoadedScriptEvent", "link(15:level)") + On(17, "OnUnityTriggerEnterScriptEvent", "link(17:other)") +
                On(19, "OnUnityTriggerExit2DScriptEvent", "'exit2D'") + On(21, "OnUnityApplicationQuitScriptEvent", "'quit'") +
                On(23, "OnUnityEnableScriptEvent", "'enable'")) + "</script>\n";
            ScriptComponent component = Holder<ScriptComponent>(text);
            // The 0.25 is expected back as the update event's deltaTime. The expected order of the
            // first frame is awake, enable, start, fixed update, then update.
            Frames(1, 0.25f);
            Assert.Equal(new[] { "entry", "awake", "enable", "start", "fixed", "0.25" }, Log);
            Log.Clear();
            Player.SendApplicationMessage("OnApplicationPause", true);
            Player.RegisterLevel("extra", () => { });
            Application.LoadLevelAdditive("extra");
            component.SendMessage("OnTriggerEnter", component.gameObject.AddComponent<BoxCollider>());
            component.SendMessage("OnTriggerExit2D", component.gameObject.AddComponent<Collider2D>());
            Frames(1, 0.5f);
            // The late update of the frame before is expected first in this batch, and again just
            // before "quit". Pause logs "True", the loaded level "0", and a collider its name and
            // type.
            Assert.Equal(new[] { "late", "True", "0", "holder (UnityEngine.BoxCollider)", "exit2D", "fixed", "0.5" }, Log);
            Log.Clear();
            Player.Quit();
            Assert.Equal(new[] { "late", "quit" }, Log);
        }

        [Fact]
        public void ActorEventsReachTheScriptWithTheirArguments()
        {
            string text = "<script>\n<actor name=\"this\">\n<actor name=\"door\">\n" + Stage(0, Call(2, "UnityEngine.Debug", "Log(object)", 0, "'param-message':'entry'") +
                Node(3, "ActorEventScriptEvent", "'actor':actor(door)", "'eventName':'Open'", "'onEvent':'4'") +
                Call(4, "UnityEngine.Debug", "Log(object)", 0, "'param-message':link(3:argumentInt)") +
                Node(5, "ActorEventScriptEvent", "'actor':actor(this)", "'eventName':'Knock'", "'onEvent':'6'") +
                Call(6, "UnityEngine.Debug", "Log(object)", 0, "'param-message':link(5:argumentRaw)") +
                Node(7, "ActorEventScriptEvent", "'actor':actor(this)", "'eventName':'Step'", "'onEvent':'8'") +
                Call(8, "UnityEngine.Debug", "Log(object)", 0, "'param-message':link(7:argumentFloat)")) + "</script>\n";
            ScriptComponent component = Holder<ScriptComponent>(text);
            GameObject door = new GameObject("door");
            door.SetActive(false);
            // Set while door is inactive, so actorName is in place before the link wakes.
            Set(door.AddComponent<ScriptActorLink>(), "actorName", "door");
            door.SetActive(true);
            ScriptAnimationEventReceiver receiver = component.gameObject.AddComponent<ScriptAnimationEventReceiver>();
            Set(receiver, "scriptComponent", component);
            Frames(1);
            // After a frame, the script's door actor resolves to the door GameObject.
            Assert.Equal("door", component.Script.FindActor("door").GameObject.name);

            // The text after ';' is the argument, which argumentInt reads as 5.
            door.GetComponent<ScriptActorLink>().SendEvent("Open;5");
            Frames(1);
            // argumentRaw is expected to carry the string "knock-knock", not the 3 or 1.5 also
            // passed.
            Assert.True(component.SendEvent("Knock", 3, 1.5f, "knock-knock"));
            Frames(1);
            // stringParameter names the event, and floatParameter reaches argumentFloat as 0.75.
            receiver.SendMessage("SendAnimEvent", new AnimationEvent { stringParameter = "Step", floatParameter = 0.75f });
            Frames(1);
            Assert.Equal(new[] { "entry", "5", "knock-knock", "0.75" }, Log);
        }

        [Fact]
        public void LookAtTurnsTowardItsTarget()
        {
            GameObject target = new GameObject("target");
            target.transform.position = new Vector3(10f, 0f, 0f);
            ScriptActorLookAt lookAt = new GameObject("looker").AddComponent<ScriptActorLookAt>();
            lookAt.SetTarget(target.transform);
            // 120 frames of turning should leave forward within 0.01 of +x, the direction to the
            // target at x = 10.
            Frames(120);
            Assert.True(Vector3.Distance(lookAt.transform.forward, Vector3.right) < 0.01f);
        }

        [Fact]
        public void ChannelMessagesReachListenersWithTypedArguments()
        {
            // The stage broadcasts Say with "hi" and the int 2, and listens for Say with arg1
            // typed as string, so it hears its own broadcast.
            string text = "<script>\n" + Stage(0, Node(2, "ChannelBroadcastScriptAction", "'channel':channel(chat)", "'messageName':'Say'", "'arg1':(string)'hi'", "'arg2':(int)2") +
                Node(3, "ChannelMessageScriptEvent", "'channel':channel(chat)", "'messageName':'Say'", "'arg1Type':'string'", "'onEvent':'4'") +
                Call(4, "UnityEngine.Debug", "Log(object)", 0, "'param-message':link(3:arg1)")) + "</script>\n";
            Holder<ScriptComponent>(text);
            ScriptChannelBroadcast broadcast = new GameObject("broadcast").AddComponent<ScriptChannelBroadcast>();
            Set(broadcast, "channelName", "chat");
            Set(broadcast, "messageName", "Say");
            Frames(1);
            broadcast.BroadcastToChannel("yo");
            Frames(1);
            // An int given as the string-typed first argument arrives as null and is logged as
            // "Null".
            broadcast.BroadcastToChannel(7);
            Frames(1);
            Assert.Equal(new[] { "hi", "yo", "Null" }, Log);
        }

        [Fact]
        public void ReferenceDBLibrariesAndObjectsAreFoundByScripts()
        {
            // limit is public and secret is not. Bigger here compares against limit instead of 10.
            string library = "<library guid=2c7d9a41-5b3e-4f60-8d21-9e4b1a6c3f55>\n<variable name=\"limit\" type=\"float\" public=\"1\" value=10>\n" +
                "<variable name=\"secret\" type=\"float\" public=\"0\" value=99>\n" + Bigger.Replace("(float)10", "var(limit)") + "</library>\n";
            GameObject db = new GameObject("ReferenceDB");
            db.SetActive(false);
            ReferenceDB references = db.AddComponent<ReferenceDB>();
            Set(references, "referencedLibraries", new[] { new ReferenceDB.RefLibrary("2c7d9a41-5b3e-4f60-8d21-9e4b1a6c3f55", new TextAsset(library) { name = "mathlib" }) });
            // Entries are looked up by guid: by the dependency below, by scene(guid) and by
            // asset(guid).
            Set(references, "referencedSceneObjects", new[] { new ReferenceDB.RefObject("11111111-2222-3333-4444-555555555555", new GameObject("lamp")) });
            Set(references, "referencedObjects", new[] { new ReferenceDB.RefObject("66666666-7777-8888-9999-000000000000", new TextAsset("") { name = "notes" }) });
            db.SetActive(true);
            // [0] refers to the first dependency, so [0].Bigger(42) = Max(42, 10) = 42 and
            // [0].limit is 10.
            string text = "<script>\n<library>\n<dependency guid=2c7d9a41-5b3e-4f60-8d21-9e4b1a6c3f55>\n</library>\n" +
                Stage(0, Node(2, "ScriptFunctionNode", "'function':'[0].Bigger'", "'param-x':42", "'onFinished':'3'") +
                         Call(3, "UnityEngine.Debug", "Log(object)", 4, "'param-message':link(2:return-y)") +
                         Call(4, "UnityEngine.Debug", "Log(object)", 5, "'param-message':var([0].limit)") +
                         Call(5, "UnityEngine.Debug", "Log(object)", 6, "'param-message':var([0].secret)") +
                         Call(6, "UnityEngine.Debug", "Log(object)", 7, "'param-message':scene(11111111-2222-3333-4444-555555555555)") +
                         Call(7, "UnityEngine.Debug", "Log(object)", 0, "'param-message':asset(66666666-7777-8888-9999-000000000000)")) + "</script>\n";
            Holder<ScriptComponent>(text);
            Frames(2);
            // The error for the non-public secret is expected before node 3's output, and its
            // value logs as "Null". Objects log as name and type.
            Assert.Equal(new[] { "Unable to find variable [[0].secret] for [param-message].", "42", "10", "Null", "lamp (UnityEngine.GameObject)", "notes (UnityEngine.TextAsset)" }, Log);
        }

        [Fact]
        public void FunctionsInvokedFromCodeReturnTheirResults()
        {
            string text = "<script>\n" + Library.Replace("</library>", Bigger.Replace("\"waitOneFrame\":false", "\"waitOneFrame\":true") + "</library>") +
                Stage(0, Node(2, "StageExitScriptAction")) + Stage(1, "") + "</script>\n";
            ScriptComponent component = Holder<ScriptComponent>(text);
            // Bigger(3) = 10, and the invocation is expected to finish only after a frame.
            ScriptInvocation invocation = component.InvokeFunction("Bigger", true, 3f);
            Assert.False(invocation.Finished);
            Frames(1);
            Assert.True(invocation.Finished);
            Assert.Equal(10f, invocation.Result);
            invocation = component.Script.FindFunction("Bigger").Invoke(false, 12.5f);
            Frames(1);
            Assert.Equal(12.5f, invocation.GetResult<float>(0));
            // Passing a string where Bigger takes a float throws ArgumentException.
            Assert.Throws<ArgumentException>(() => component.InvokeFunction("Bigger", true, "3"));
        }

        [Fact]
        public void SetVariableAndComponentOverridesReachTheScriptInstance()
        {
            GameObject target = new GameObject("target");
            ScriptComponent component = Holder<ScriptComponent>(TwoStages.Replace("type=\"string\" public=\"1\" value=\"Hello\"", "type=\"UnityEngine.Object\" public=\"1\""), c =>
            {
                // The overrides replace the defaults. With base at 7, stage 0 logs Max(7, 4) = 7,
                // and greeting, now an Object variable, takes obj(0), the first serialized object.
                Set(c, "serializedProps", new[] { new ScriptComponent.SerializedProperty("base", "7"), new ScriptComponent.SerializedProperty("greeting", "obj(0)") });
                Set(c, "serializedObjects", new UnityEngine.Object[] { target });
            });
            Frames(3);
            Assert.Equal(new[] { "7", "target (UnityEngine.GameObject)" }, Log);

            ScriptSetVariable setter = new GameObject("setter").AddComponent<ScriptSetVariable>();
            Set(setter, "guid", "6f1c2a52-0d5e-4c1b-9a51-3f4a8e0b7c11");
            Set(setter, "variableName", "base");
            // The setter was added to an active object, so Awake is sent again with guid and
            // variableName in place.
            setter.SendMessage("Awake");
            setter.SetFloatValue(1f);
            // Without scriptInstanceName, the set leaves this instance's base at 7. Once it names
            // the holder's GameObject, "holder", the next set reaches it.
            Assert.Equal(7f, component.Script.FindVariable("base").GetValue());
            Set(setter, "scriptInstanceName", "holder");
            setter.SetFloatValue(1f);
            Assert.Equal(1f, component.Script.FindVariable("base").GetValue());
        }

        [Fact]
        public void ExpressionsEvaluateInDoubleAndLongMode()
        {
            ScriptExpression expression = new ScriptExpression();
            Assert.True(expression.Parse("exp(0) + ceil(1.2) + 2pi - pi*2 + A"));
            expression.SetVariableValue('A', 0.5);
            // exp(0) + ceil(1.2) = 1 + 2 = 3. 2pi is read as 2 * pi, so 2pi - pi*2 is 0, and
            // adding A = 0.5 gives 3.5.
            Assert.Equal(3.5, expression.ExecuteDouble(), 6);
            Assert.True(expression.Parse("7 / 2 + max(B, 3) - e"));
            expression.SetVariableValue('B', 4L);
            // In long mode 7 / 2 is 3 and e counts as 2, so 3 + max(4, 3) - 2 = 5.
            Assert.Equal(5L, expression.ExecuteLong());
            Assert.True(expression.Parse("0xFE + 1e3 + 2E1"));
            // 254 + 1000 + 20 = 1274, so hex and both exponent letter cases are read.
            Assert.Equal(1274L, expression.ExecuteLong());
            // A missing ')' fails the parse and sets HasError.
            Assert.False(expression.Parse("sqrt(2"));
            Assert.True(expression.HasError);
        }

        [Fact]
        public void DefinesAreReadFromTheResourceList()
        {
            // UNITY_STANDALONE is expected in the resource list and UNITY_EDITOR not.
            Assert.True(ScriptDefines.IsDefined("UNITY_STANDALONE"));
            Assert.False(ScriptDefines.IsDefined("UNITY_EDITOR"));
            Assert.True(ScriptDefines.EvaluteExpression("UNITY_STANDALONE && !UNITY_EDITOR"));
        }

        static string Write(string text)
        {
            // Parses text into a script with a fixed guid and writes it back out, so two writes
            // can be compared.
            Script script = new Script(false, false, new Guid("6f1c2a52-0d5e-4c1b-9a51-3f4a8e0b7c11"), "test", "test");
            script.Parse(new StringReader(text));
            StringWriter writer = new StringWriter();
            script.Serialize(new ScriptWriter(writer), false);
            return writer.ToString();
        }

        [Fact]
        public void ScriptTextReadAndWrittenAgainIsTheSame()
        {
            string written = Write(TwoStages);
            // Writing is stable: text written once reads and writes back unchanged.
            Assert.Equal(written, Write(written));
            Assert.Contains("\t\"param-a\":var(base),", written);
            Assert.Contains("\t\"param-b\":(float)4,", written);
            Assert.Contains("\t\"param-message\":link(2:result),", written);
            // Carriage returns are dropped so the check holds with whatever newline StringWriter
            // uses.
            Assert.Contains("\t\"position\":\"200,0\"\n}", written.Replace("\r", ""));
            Assert.Contains("<variable name=\"greeting\" type=\"string\" public=\"1\" value=\"Hello\">", written);

            object[] values = { new Vector3(1.5f, -2f, 0.25f), new Color(1f, 0.5f, 0f, 1f), Quaternion.identity, "a, \"b\"\nc", 'x', 42,
                                new[] { 1, 2 }, TextAnchor.LowerRight, typeof(Debug), (LayerMask)5, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 2f)) };
            foreach (object value in values)
            {
                string text = ScriptUtility.SerializeBoxedValue(value, null);
                // Parsed as object with no type hint, so the text alone must bring back the type,
                // and writing it again must give the same text.
                object parsed = ScriptUtility.ParseValue(null, null, "p", text, typeof(object), false, false, null);
                Assert.IsType(value.GetType(), parsed, false);
                Assert.Equal(text, ScriptUtility.SerializeBoxedValue(parsed, null));
            }
        }

        sealed class ThrowingListener : IChannelListener
        {
            public void OnMessageReceived(ScriptChannel channel, string messageName, object[] args) { throw new InvalidOperationException("boom"); }
        }

        [Fact]
        public void ChannelTakesListenersAgainAfterAListenerThrew()
        {
            ScriptChannel channel = ScriptChannel.FindOrCreate("throwing-listener");
            ThrowingListener listener = new ThrowingListener();
            channel.AddListener(listener, "Boom");
            // The exception comes out of Broadcast, and the remove and add after it must still
            // work on the same channel.
            Assert.Throws<InvalidOperationException>(() => channel.Broadcast("Boom"));
            channel.RemoveListener(listener, "Boom");
            channel.AddListener(listener);
            channel.RemoveListener(listener);
        }

        [Fact]
        public void EngineMessagesAfterASwitchToAStageWithoutTheirEventDoNotThrow()
        {
            string text = "<script>\n" + Stage(0, Node(2, "OnUnityStartScriptEvent", "'onEvent':''")) + Stage(1, Print(2, "'second'")) + "</script>\n";
            // Stage 0's Start event has no target, and the script has moved to stage 1 before
            // Start arrives. That must not throw, and stage 1 prints "second".
            Holder<ScriptComponent>(text).Script.NavigateToStage(1);
            Frames(1);
            Assert.Equal(new[] { "second" }, Log);
            Log.Clear();
            // The same holds for late update: stage 0 navigates away at once, and the late update
            // arrives for stage 1, which has no such event.
            text = "<script>\n" + Stage(0, Node(2, "NavigateStageScriptAction", "'stageIndex':1") + Node(3, "OnUnityLateUpdateScriptEvent", "'onEvent':''")) +
                Stage(1, Print(2, "'second'")) + "</script>\n";
            Holder<ScriptComponent>(text);
            Frames(2);
            Assert.Equal(new[] { "second" }, Log);
        }

        [Fact]
        public void ExecuteOnAllActionWaitsAgainForEveryTriggerAfterAStageRestart()
        {
            string text = "<script>\n<actor name=\"this\">\n" + Stage(0, Print(2, "'entry'") +
                Node(3, "ActorEventScriptEvent", "'actor':actor(this)", "'eventName':'A'", "'onEvent':'5'") +
                Node(4, "ActorEventScriptEvent", "'actor':actor(this)", "'eventName':'B'", "'onEvent':'6'") +
                Print(5, "'a'", 7) + Print(6, "'b'", 7) + Print(7, "'both'")) + "</script>\n";
            ScriptComponent component = Holder<ScriptComponent>(text);
            // Node 7 is the one with two incoming links, from 5 and 6. ExecuteOnAll makes it wait
            // until both have fired.
            component.Script.CurrentStage.FindNodesOfType<ReflectionCallMethodScriptAction>().Single(a => a.TriggerLinkCount == 2).ExecuteMode = ScriptAction.ExecuteModes.ExecuteOnAll;
            Frames(1);
            component.SendEvent("A", null);
            Frames(1);
            component.Script.NavigateToStage(0);
            Frames(1);
            component.SendEvent("B", null);
            Frames(1);
            // A fired before the restart and B after it, so "both" is never printed: the restart
            // clears what node 7 had seen.
            Assert.Equal(new[] { "entry", "a", "entry", "b" }, Log);
        }
    }
}
