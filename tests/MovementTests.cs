/*
 * Tests the spline components, the SplineFollower that moves objects along them, the GroundMover
 * and MovementAnimator, and the movement scripting nodes. Path builds spline components, measuring
 * each curve before attaching it. The scripted tests run generated one-stage scripts through
 * RunNodes and reach scene objects through a ReferenceDB. Time-based expectations assume each
 * frame advances 1/60 s, as the Walk helper and the falling heights show. The static arrival event
 * is unsubscribed in a finally block, so later tests do not see the handler.
 */
using System.Collections.Generic;
using System.Linq;
using CytaZa;
using Movement.Components;
using Movement.Splines;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MovementTests : Scene
    {
        static readonly Vector3[] Zigzag = { new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(2, 0, 0), new Vector3(3, 1, 0) };

        /// <summary>
        /// CalculateDistance runs before the curve is assigned, so length and distance-to-time
        /// queries on the component use the measured length. The component lives on a new
        /// GameObject named after its type.
        /// </summary>
        static T Path<T>(SplineBase curve) where T : SplineBehaviour
        {
            T component = new GameObject(typeof(T).Name).AddComponent<T>();
            curve.CalculateDistance();
            Set(component, "spline", curve);
            return component;
        }

        /// <summary>
        /// Compares vectors by the length of their difference, since curve arithmetic rarely gives
        /// exactly equal floats.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
        {
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void SplineComponentsEvaluateHandWorkedValues()
        {
            var line = Path<LinearSpline>(new LinearCurve(Vector3.zero, new Vector3(0, 0, 4)));
            // Linear interpolation puts a quarter of the way from 0 to 4 on z at 1. The velocity
            // is end minus start, (0,0,4), at any time.
            Near(new Vector3(0, 0, 1), line.EvaluatePoint(0.25f));
            Near(new Vector3(0, 0, 4), line.EvaluateVelocity(0.9f));
            Assert.Equal(4f, line.TotalDistance, 4);
            // With 101 samples the times are 0, 0.01 … 1, so the foot of the perpendicular at z =
            // 2 (time 0.5) is sampled exactly; its distance is the y offset, 5.
            Assert.Equal(0.5f, line.GetClosestT(new Vector3(0, 5, 2), 101), 4);
            Assert.Equal(5f, line.GetDistanceFromPoint(new Vector3(0, 5, 2), 101), 4);

            // Control point raised to twice the wanted peak, as the jump does it.
            var arc = Path<QuadraticBezierSpline>(new QuadraticBezierCurve(Vector3.zero, new Vector3(1, 4, 0), new Vector3(2, 0, 0)));
            // Quadratic Bezier weights at 0.5 are 1/4, 1/2 and 1/4, giving x = 0.5*1 + 0.25*2 = 1
            // and y = 0.5*4 = 2. The start velocity is 2*(P1 - P0) = (2,8,0).
            Near(new Vector3(1, 2, 0), arc.EvaluatePoint(0.5f));
            Near(new Vector3(2, 8, 0), arc.EvaluateVelocity(0f));
            // Acceleration is constant at 2*(P0 - 2*P1 + P2) = 2*(0,-8,0), so any time gives
            // (0,-16,0).
            Near(new Vector3(0, -16, 0), arc.EvaluateAcceleration(0.3f));

            // No spline set: the default curve (0,0,0) (0,2,1) (0,2,3) (0,0,4).
            var cubic = new GameObject("cubic").AddComponent<CubicBezierSpline>();
            // Cubic weights at 0.5 are 1/8, 3/8, 3/8 and 1/8, giving y = 3/8*2 + 3/8*2 = 1.5 and z
            // = 3/8*1 + 3/8*3 + 1/8*4 = 2.
            Near(new Vector3(0, 1.5f, 2), cubic.EvaluatePoint(0.5f));

            // Open: quadratic end segments through the first and last three points, a
            // Catmull-Rom cubic between; it passes through every point.
            var open = Path<OpenCatmullRomSpline>(new OpenCatmullRom(Zigzag));
            Near(Zigzag[0], open.EvaluatePoint(0f));
            // Four points give three segments of a third each. Time 1/6 is the middle of the
            // first, on the parabola y = 2x - x*x through the first three points, so x = 0.5 gives
            // y = 0.75.
            Near(new Vector3(0.5f, 0.75f, 0), open.EvaluatePoint(1f / 6f));
            Near(Zigzag[1], open.EvaluatePoint(1f / 3f));
            // The middle segment is the Catmull-Rom cubic over all four points at u = 0.5: x = 1.5
            // and y = 0.5*(2 - 6/4 + 4/8) = 0.5.
            Near(new Vector3(1.5f, 0.5f, 0), open.EvaluatePoint(0.5f));
            // The velocity is the derivative in the segment's own parameter u, not scaled by the
            // three segments: x = 0.5*2 = 1 and y = 0.5*(-6 + 3) = -1.5.
            Near(new Vector3(1, -1.5f, 0), open.EvaluateVelocity(0.5f));
            // Time 5/6 is the middle of the last segment, the parabola y = (x - 2)^2 through the
            // last three points, which gives 0.25 at x = 2.5.
            Near(new Vector3(2.5f, 0.25f, 0), open.EvaluatePoint(5f / 6f));
            Near(Zigzag[3], open.EvaluatePoint(1f));
            Assert.False(open.IsLoopable);

            // Evenly spaced points on a line: length 3, and distance maps to time linearly.
            var straight = Path<OpenCatmullRomSpline>(new OpenCatmullRom(new[] { Vector3.zero, Vector3.right, 2 * Vector3.right, 3 * Vector3.right }));
            // Evenly spaced collinear points make every segment straight, so the length is 3 and a
            // distance d moves time by d / 3.
            Assert.Equal(3f, straight.TotalDistance, 4);
            Assert.Equal(0.5f, straight.AdvanceTimeByDistance(0f, 1.5f), 3);
            // 0.7 - 1.5/3 = 0.2.
            Assert.Equal(0.2f, straight.AdvanceTimeByDistance(0.7f, -1.5f), 3);
            // An open spline clamps: going too far forward stops at 1 and too far back at 0.
            Assert.Equal(1f, straight.AdvanceTimeByDistance(0.9f, 5f));
            Assert.Equal(0f, straight.AdvanceTimeByDistance(0.1f, -5f));

            var loop = Path<ClosedCatmullRomSpline>(new ClosedCatmullRom(new[] { Vector3.left, Vector3.back, Vector3.right, Vector3.forward }));
            // Four segments of a quarter each; time 0.125 is the middle of the left-to-back
            // segment, with forward before it and right after it as neighbours, so x = z =
            // 0.5*(-1.25) = -0.625.
            Near(new Vector3(-0.625f, 0, -0.625f), loop.EvaluatePoint(0.125f));
            // Times past 1 wrap on a closed spline, so 1.125 lands on the same point as 0.125.
            Near(new Vector3(-0.625f, 0, -0.625f), loop.EvaluatePoint(1.125f));
            Assert.True(loop.IsLoopable);
            // The four points are placed symmetrically, so every segment has the same length and
            // half the length covers two segments: 0.75 + 0.5 wraps to 0.25.
            Assert.Equal(0.25f, loop.AdvanceTimeByDistance(0.75f, loop.TotalDistance / 2f), 3);
        }

        [Fact]
        public void FollowerReachesTheEndOfAnOpenSplineAndReportsArrival()
        {
            var path = Path<OpenCatmullRomSpline>(new OpenCatmullRom(Zigzag));
            var follower = new GameObject("mover").AddComponent<SplineFollower>();
            Set(follower, "spline", path);
            Set(follower, "speed", 2f);
            // With constantSpeed, the speed is read as distance per second, which the
            // DistanceBetweenTimes check below relies on.
            Set(follower, "constantSpeed", true);
            Set(follower, "startEnabled", true);
            var arrived = new List<SplineFollower>();
            SplineFollower.FollowerDelegate onArrived = f => arrived.Add(f);
            // The event is static, so the handler is removed in finally even when an assertion
            // inside fails.
            SplineFollower.FollowerReachedDestination += onArrived;
            try
            {
                Frames(30);
                // Half a second at 2 units a second: a unit along the curve.
                Assert.Equal(1f, path.DistanceBetweenTimes(0f, follower.SplineTime), 1);
                Assert.Empty(arrived);
                Frames(200);
            }
            finally { SplineFollower.FollowerReachedDestination -= onArrived; }

            // Arrival is reported once, with the follower itself. The follower stops with its time
            // held at exactly 1, on the last point.
            Assert.Equal(new[] { follower }, arrived);
            Assert.False(follower.IsRunning);
            Assert.Equal(1f, follower.SplineTime);
            Near(Zigzag[3], follower.transform.position);
        }

        [Fact]
        public void FollowerLoopsAClosedSplineByTime()
        {
            var path = Path<ClosedCatmullRomSpline>(new ClosedCatmullRom(new[] { Vector3.left, Vector3.back, Vector3.right, Vector3.forward }));
            var follower = new GameObject("mover").AddComponent<SplineFollower>();
            Set(follower, "spline", path);
            Set(follower, "speed", 0.5f);
            Set(follower, "rotationMode", SplineFollower.RotationModes.Forward);
            // A short rotationTime lets the facing settle close to the spline's forward direction,
            // which is checked to within 30 degrees.
            Set(follower, "rotationTime", 0.02f);
            Set(follower, "startEnabled", true);

            Frames(150);

            // 2.5 s at half the loop a second: one and a quarter times round.
            Assert.True(follower.IsRunning);
            Assert.Equal(0.25f, follower.SplineTime, 2);
            // The position is the spline point at the wrapped time.
            Near(path.EvaluatePoint(follower.SplineTime), follower.transform.position);
            Assert.True(Vector3.Angle(path.EvaluateForward(follower.SplineTime), follower.transform.forward) < 30f);
        }

        [Fact]
        public void CameraModeTurnsTheFollowerToTheSplineRotations()
        {
            // The rotations turn from identity to facing +x over the last two points, and
            // evaluating at time 1 gives the last rotation exactly.
            var look = Quaternion.LookRotation(Vector3.right);
            var curve = new CameraCatmullRom(new[] { Vector3.zero, Vector3.forward, 2 * Vector3.forward, 3 * Vector3.forward },
                new[] { Quaternion.identity, Quaternion.identity, look, look });
            var path = Path<CameraSpline>(curve);
            Assert.Equal(look, path.EvaluateRotation(1f));

            var follower = new GameObject("camera").AddComponent<SplineFollower>();
            Set(follower, "spline", path);
            Set(follower, "speed", 0.5f);
            Set(follower, "rotationMode", SplineFollower.RotationModes.Camera);
            Set(follower, "rotationTime", 0.1f);
            // Starting half way, 70 frames at half the spline a second (0.58) would pass the end.
            // The follower therefore ends on the last point, facing right to within 10 degrees
            // after the 0.1 s rotation time.
            follower.SplineTime = 0.5f;
            follower.StartMoving();

            Frames(70);
            Assert.True(Vector3.Angle(Vector3.right, follower.transform.forward) < 10f);
            Near(3 * Vector3.forward, follower.transform.position);
        }


        [Fact]
        public void GroundMoverFallsAtCappedSpeedAndBounces()
        {
            var go = new GameObject("unit");
            go.transform.position = new Vector3(0, 2, 0);
            var mover = go.AddComponent<GroundMover>();
            Set(mover, "maximumVelocity", 3f);
            mover.Bouncyness = 0.5f;
            var heights = new List<float>();
            for (int i = 0; i < 150; i++)
            {
                Frames(1);
                heights.Add(go.transform.position.y);
            }

            // Gravity until the 3 units a second cap, then a steady fall.
            Assert.Equal(2f - 9.81f / 3600f, heights[0], 4);
            // Gravity reaches the cap after 3 / 9.81 ≈ 0.31 s, about 19 frames, so frames 30 to 31
            // fall exactly 3/60.
            Assert.Equal(3f / 60f, heights[30] - heights[31], 4);
            // With no ground hit, the last ground height (0) stops the fall; half the landing
            // speed sends it back up about 1.5 * 1.5 / (2 * 9.81) units.
            int landed = heights.FindIndex(h => h < 0.05f);
            // The expected rise, 1.5 * 1.5 / 19.62, is about 0.115, inside the 0.1 to 0.15 range.
            // The rise is measured over the 30 frames from the first height below 0.05.
            Assert.InRange(heights.GetRange(landed, 30).Max() - heights[landed], 0.1f, 0.15f);
            // After 150 frames the bounces have died out and the unit rests exactly at 0.
            Assert.Equal(0f, heights[149]);
            Assert.True(mover.IsOnGround);
        }

        [Fact]
        public void MovementAnimatorSwitchesFromWalkToRunAfterTheSafeTime()
        {
            var go = new GameObject("unit");
            go.AddComponent<GroundMover>();
            var animator = go.AddComponent<Animator>();
            go.AddComponent<MovementAnimator>();

            // Walk moves the unit 1.5 units a second, which counts as walking; the animator's
            // speed then reads 1.5.
            Walk(go, 1.5f, 10);
            Assert.True(animator.GetBool("IsWalking"));
            Assert.Equal(1.5f, animator.speed, 2);

            // Running speed has to be kept for more than 0.6 s before the run starts.
            Walk(go, 4.5f, 30);
            // 30 frames is 0.5 s, under the 0.6 s needed, so the unit keeps walking.
            Assert.True(animator.GetBool("IsWalking"));
            Assert.False(animator.GetBool("IsRunning"));
            Walk(go, 4.5f, 10);
            // 10 more frames make 40, about 0.67 s at running speed, so the run starts and the
            // walk flag clears.
            Assert.True(animator.GetBool("IsRunning"));
            Assert.False(animator.GetBool("IsWalking"));
            Walk(go, 4.5f, 1);
            Assert.Equal(1.5f, animator.speed, 2);

            Walk(go, 0f, 1);
            Assert.False(animator.GetBool("IsRunning"));
            // One frame without movement clears the run and resets the animator speed to 1.
            Assert.Equal(1f, animator.speed);
        }

        static void Walk(GameObject go, float speed, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Dividing by 60 makes the per-frame step match the given speed at 1/60 s a frame.
                go.transform.position += Vector3.right * speed / 60f;
                Frames(1);
            }
        }

        /// <summary>
        /// Runs a script of one stage: the nodes ("Type 'port':value ...") in order, each going on
        /// to the next, then the exit; @name stands for a scene object a ReferenceDB registers.
        /// </summary>
        static void RunNodes(Dictionary<string, Object> scene, params string[] nodes)
        {
            // Guid i + 1 gives each scene object its own id in dictionary order. refs[r] and
            // scene.Keys.ElementAt(r) enumerate the same unchanged dictionary, so names and guids
            // line up.
            var refs = scene.Select((e, i) => new ReferenceDB.RefObject(new System.Guid(i + 1, 0, 0, new byte[8]), e.Value)).ToArray();
            var db = new GameObject("ReferenceDB");
            // The ReferenceDB is filled while inactive, so it sees its objects when it is
            // activated.
            db.SetActive(false);
            Set(db.AddComponent<ReferenceDB>(), "referencedSceneObjects", refs);
            db.SetActive(true);

            // Node 1 is the entry point and starts node 2, the first node given.
            string text = "<script>\n<stage index=0 name=\"S\">\n{\n'id':1,\n'type':'CytaZa.StageEntrypointScriptEvent',\n'onEvent':'2',\n'position':'0,0'\n}\n";
            // The loop runs once past the last node to add the exit action. Node i gets id i + 2
            // and continues at i + 3, so the first given node is 2 and its outputs are linked as
            // link(2:...).
            for (int i = 0; i <= nodes.Length; i++)
            {
                string node = i < nodes.Length ? nodes[i] : "CytaZa.StageExitScriptAction";
                for (int r = 0; r < refs.Length; r++)
                    node = node.Replace("@" + scene.Keys.ElementAt(r), "scene(" + refs[r].guid + ")");
                // Parts are split on spaces, so port values must not contain spaces. A type name
                // without a dot gets the Movement.ScriptingNodes namespace.
                string[] parts = node.Split(' ');
                text += "{\n'id':" + (i + 2) + ",\n'type':'" + (parts[0].Contains(".") ? parts[0] : "Movement.ScriptingNodes." + parts[0]) + "',\n" +
                    string.Concat(parts.Skip(1).Select(p => p + ",\n")) + "'onFinished':'" + (i + 3) + "',\n'position':'0,0'\n}\n";
            }
            var go = new GameObject("script");
            go.SetActive(false);
            // Single quotes are written throughout and turned into double quotes here, so the
            // generated text, port values included, ends up double-quoted.
            Set(go.AddComponent<ScriptComponent>(), "script", new ScriptBrowser { scriptAsset = new TextAsset((text + "</stage>\n</script>\n").Replace('\'', '"')) { name = "test" } });
            go.SetActive(true);
        }

        static string LogNode(string port)
        {
            // The port value is passed to UnityEngine.Debug.Log, and the tests read it back
            // through Log.
            return "CytaZa.ReflectionCallMethodScriptAction 'reflectionType':'UnityEngine.Debug' 'methodName':'Log(object)' 'param-message':" + port;
        }

        [Fact]
        public void GroundMoverNodesReadSetAndToggleTheMover()
        {
            var mover = new GameObject("unit").AddComponent<GroundMover>();
            // Ids follow the RunNodes numbering: node 2 reads active and 3 logs it, 4 toggles, 5
            // reads again, 7 sets and 8 reads the bounciness, 10 sets and 11 reads the layers, and
            // 12 toggles back.
            RunNodes(new Dictionary<string, Object> { { "mover", mover } },
                "GetGroundMoverActive 'groundMover':@mover", LogNode("link(2:isActive)"),
                "GroundMoverToggleActive 'groundMover':@mover",
                "GetGroundMoverActive 'groundMover':@mover", LogNode("link(5:isActive)"),
                "SetGroundMoverBouncyness 'groundMover':@mover 'bouncyness':1.5",
                "GetGroundMoverBouncyness 'groundMover':@mover", LogNode("link(8:bouncyness)"),
                "SetGroundMoverLayer 'groundMover':@mover 'groundLayers':5",
                "GetGroundMoverLayer 'groundMover':@mover", "GroundMoverToggleActive 'groundMover':@mover");
            Frames(3);

            // Bouncyness is clamped to 1; the mover's own layer (0) is taken out of the mask.
            Assert.Equal(new[] { "True", "False", "1" }, Log);
            // Mask 5 has bits 0 and 2 set; clearing bit 0 leaves 4.
            Assert.Equal(4, mover.GroundLayers.value);
            // The two toggles cancel each other, so the mover ends active.
            Assert.True(mover.IsActive);
        }

        [Fact]
        public void FollowerNodesSetTheSplineAndWrappedTime()
        {
            var loop = Path<ClosedCatmullRomSpline>(new ClosedCatmullRom(new[] { Vector3.left, Vector3.back, Vector3.right, Vector3.forward }));
            var follower = new GameObject("mover").AddComponent<SplineFollower>();
            RunNodes(new Dictionary<string, Object> { { "follower", follower }, { "loop", loop } },
                "SetFollowerSpline 'follower':@follower 'spline':@loop", "SetFollowerTime 'follower':@follower 'time':1.25");
            Frames(2);
            Assert.Same(loop, follower.Spline);
            // Time 1.25 wraps to 0.25 on the closed spline.
            Assert.Equal(0.25f, follower.SplineTime, 4);
        }

        [Fact]
        public void SplineQueryNodesEvaluateAndFindTheClosest()
        {
            var line = Path<LinearSpline>(new LinearCurve(Vector3.zero, new Vector3(0, 0, 4)));
            RunNodes(new Dictionary<string, Object> { { "line", line } },
                "SplineEvaluatePoint 'spline':@line 'time':0.25", LogNode("link(2:point)"),
                "SplineEvaluateVelocity 'spline':@line 'time':0.25", LogNode("link(4:velocity)"),
                "SplineClosestPoint 'spline':@line 'point':'3,1,9'", LogNode("link(6:result)"),
                "SplineClosestTime 'spline':@line 'point':'3,1,-2'", LogNode("link(8:time)"));
            Frames(2);
            // The closest point to (3,1,9) lies past the end and clamps to (0,0,4); the one to
            // (3,1,-2) lies before the start, at time 0.
            Assert.Equal(new[] { "(0.0, 0.0, 1.0)", "(0.0, 0.0, 4.0)", "(0.0, 0.0, 4.0)", "0" }, Log);
        }

        [Fact]
        public void JumpNodeArcsToTheDestinationAndGivesTheMoverBack()
        {
            var unit = new GameObject("unit");
            var mover = unit.AddComponent<GroundMover>();
            var agent = unit.AddComponent<NavMeshAgent>();
            // The jump runs over 1 s (60 frames) from the start to (4,0,0) with a peak of 2. After
            // it, the log node prints "landed".
            RunNodes(new Dictionary<string, Object> { { "unit", unit.transform } },
                "TransformJumpScriptAction 'transform':@unit 'destination':'4,0,0' 'jumpHeight':2 'jumpTime':1", LogNode("'landed'"));
            // Half way through the jump time: half way across, at the jump height.
            Frames(30);
            // While the unit is in the air, the GroundMover is off and the NavMeshAgent is stopped
            // with position updates disabled.
            Near(new Vector3(2, 2, 0), unit.transform.position, 0.05f);
            Assert.False(mover.IsActive);
            Assert.True(agent.isStopped && !agent.updatePosition);
            Assert.Empty(Log);

            // 61 frames in all pass the 1 s jump time, so the unit lands exactly on the
            // destination and the mover is active again.
            Frames(31);
            Near(new Vector3(4, 0, 0), unit.transform.position);
            Assert.True(mover.IsActive);
            Assert.Equal(new[] { "landed" }, Log);
        }

        [Fact]
        public void ClosedSplineAdvancesBackwardAcrossALongFirstSegment()
        {
            // A 10 by 1 loop: the first segment holds nearly half the length, so the first guess
            // for 8 units back from time 0.25 falls below time 0.
            var rect = new ClosedCatmullRom(new[] { Vector3.zero, new Vector3(10, 0, 0), new Vector3(10, 0, 1), new Vector3(0, 0, 1) });
            rect.CalculateDistance();
            // Moving back 8 units must stay inside the first segment's range, 0 to 0.25, and going
            // forward 8 from there must return to 0.25.
            float back = rect.AdvanceTimeByDistance(0.25f, -8f);
            Assert.InRange(back, 0f, 0.25f);
            Assert.Equal(0.25f, rect.AdvanceTimeByDistance(back, 8f), 3);
        }

        [Fact]
        public void FollowerWithNegativeSpeedEasesOutAfterStopMoving()
        {
            var path = Path<OpenCatmullRomSpline>(new OpenCatmullRom(new[] { Vector3.zero, Vector3.right, 2 * Vector3.right, 3 * Vector3.right }));
            var follower = new GameObject("mover").AddComponent<SplineFollower>();
            Set(follower, "spline", path);
            // A negative speed runs the follower backward from time 1 toward 0.
            Set(follower, "speed", -0.5f);
            Set(follower, "useAcceleration", true);
            Set(follower, "acceleration", 1f);
            follower.SplineTime = 1f;
            follower.StartMoving();
            Frames(60);
            follower.StopMoving();
            float stoppedAt = follower.SplineTime;
            // At 0.5 a second with a deceleration of 1, it slows to rest within half a second.
            Frames(10);
            // Ten frames after StopMoving the time still decreases, so the follower decelerates
            // instead of halting.
            Assert.True(follower.SplineTime < stoppedAt, "kept moving back after StopMoving");
            Frames(40);
            float rest = follower.SplineTime;
            Frames(10);
            // Once the follower is at rest, two samples taken 10 frames apart are equal.
            Assert.Equal(rest, follower.SplineTime);
        }

        [Fact]
        public void BlendedMovementAnimatorClearsTheWalkInTheAir()
        {
            var go = new GameObject("unit");
            var mover = go.AddComponent<GroundMover>();
            var animator = go.AddComponent<Animator>();
            // useBlending is set through the private field before any frame runs.
            Set(go.AddComponent<MovementAnimator>(), "useBlending", true);

            Walk(go, 1.5f, 10);
            Assert.True(animator.GetBool("IsWalking"));
            Assert.Equal(1.5f, animator.speed, 2);

            // The jump turns the mover off: the unit is in the air.
            mover.IsActive = false;
            Walk(go, 1.5f, 1);
            Assert.False(mover.IsOnGround);
            // With the mover off, one frame of movement no longer counts as walking: the walk flag
            // clears and the animator speed returns to 1.
            Assert.False(animator.GetBool("IsWalking"));
            Assert.Equal(1f, animator.speed);
        }
}
}
