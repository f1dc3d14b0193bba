/*
 * Checks small engine parts one at a time, each on the fresh engine that EngineTest sets up: lazy
 * values, the object pool, event listeners and event collection, a non-repeating random draw,
 * sprite animation, relative sorting order and a 2D light. Objects are built by hand, and Frames
 * advances the engine wherever the checked result depends on updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Butcher.Core;
using Butcher.Core.GameMath;
using Butcher.Game.Components;
using Butcher.Game.Objects;
using UnityEngine;
using Xunit;

namespace Butcher.Tests {
	public class CoreTests : EngineTest {
		[Fact]
		public void LazyValuesMoveTowardTheirTarget() {
			var lazy = new LazyVector2(Vector2.zero, 40);
			lazy.target = new Vector2(100, 0);
			var linear = new LazyFloat(0, 30);
			linear.target = 1;
			float last = 0;
			Frames(1);
			for (int i = 0; i < 600; i++) {
				lazy.Process();
				// The x may drop by at most 1e-3 from one step to the next, so the approach must
				// never swing back, and the 600 steps must end exactly on the target.
				Assert.True(lazy.Value.x >= last - 1e-3f);
				last = lazy.Value.x;
				linear.ProcessLinear();
			}
			Assert.Equal(new Vector2(100, 0), lazy.Value);
			Assert.Equal(1f, linear.Value);
		}

		/// <summary>
		/// Counts the OnRevive and OnReset messages it receives, so the pool test can see when the
		/// pool sends each one.
		/// </summary>
		class Pooled : MonoBehaviour {
			public int revived;
			public int reset;

			void OnRevive() {
				revived++;
			}

			void OnReset() {
				reset++;
			}
		}

		[Fact]
		public void ObjectPoolHandsOutItsCopiesInTurnAndTakesThemBack() {
			var prefab = new GameObject("Bullet").AddComponent<Pooled>();
			prefab.gameObject.SetActive(false);
			var poolObject = new GameObject("ObjectPool");
			// The pool object stays inactive until its private types list is set by reflection, so
			// whatever it does on activation already sees one type with two copies.
			poolObject.SetActive(false);
			var pool = poolObject.AddComponent<ObjectPool>();
			var types = new[] { new ObjectPool.TypeCount { obj = prefab.gameObject, amount = 2 } };
			typeof(ObjectPool).GetField("types", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pool, types);
			poolObject.SetActive(true);

			Pooled first = ObjectPool.Next(prefab);
			Pooled second = ObjectPool.Next(prefab);
			Assert.NotSame(first, second);
			Assert.True(first.gameObject.activeSelf);
			Assert.Equal(1, first.revived);
			// With two copies, the third Next wraps around to the first copy.
			Assert.Same(first, ObjectPool.Next(prefab));
			ObjectPool.Done(first);
			Assert.Equal(1, first.reset);
			ObjectPool.DeactivateAll();
			Assert.False(second.gameObject.activeSelf);
			// Next throws for an object the pool was not given.
			Assert.Throws<UnityException>(() => ObjectPool.Next(new GameObject("Unknown")));
		}

		[Fact]
		public void EventObjectCallsItsListenersAndOnceListenersOnlyOnce() {
			var go = new GameObject("Emitter");
			EventObject events = go.AddComponent<EventObject>();
			var heard = new List<object>();
			EventCallback always = (sender, data) => heard.Add(data);
			events.On("hit", always);
			events.Once("hit", (sender, data) => heard.Add("once"));
			events.Trigger("hit", 1);
			events.Trigger("hit", 2);
			events.Off("hit", always);
			events.Trigger("hit", 3);
			// The Once listener ran on the first trigger only, and Off removed the other listener
			// before the third trigger. Each trigger called the listeners in the order they were
			// added.
			Assert.Equal(new object[] { 1, "once", 2 }, heard);
		}

		[Fact]
		public void CollectWaitsForEveryObservedObjectToSendTheEvent() {
			var a = new GameObject("A").AddComponent<EventObject>();
			var b = new GameObject("B").AddComponent<EventObject>();
			bool done = false;
			Events.Collect(new List<MonoBehaviour> { a, b }, "dead", () => done = true);
			a.Trigger("dead");
			Assert.False(done);
			b.Trigger("dead");
			Assert.True(done);

			var disabled = new GameObject("C").AddComponent<EventObject>();
			disabled.Disable();
			var observed = new List<MonoBehaviour> { disabled, new GameObject("D").AddComponent<Pooled>() };
			bool none = false;
			Events.Collect(observed, "dead", () => none = true);
			// A disabled EventObject and an object with no EventObject leave nothing to wait for:
			// the callback runs at once, and the enumerator form ends without a single step.
			Assert.True(none);
			Assert.False(Events.Collect(observed, "dead").MoveNext());
		}

		[Fact]
		public void NoRepeatingRandomDrawsEachNumberOfItsRangeOnce() {
			var random = new NoRepeatingRandom(5, 8);
			var drawn = new List<int> { random.Next(), random.Next(), random.Next() };
			drawn.Sort();
			// The upper bound 8 is excluded: three draws give 5, 6 and 7, each once.
			Assert.Equal(new[] { 5, 6, 7 }, drawn);
		}

		[Fact]
		public void ASpriteAnimationCyclesTheFramesOfItsRange() {
			var go = new GameObject("Animated");
			SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
			SpriteAnimation animation = go.AddComponent<SpriteAnimation>();
			var sprites = new Sprite[4];
			for (int i = 0; i < sprites.Length; i++) sprites[i] = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
			animation.SetFrames(sprites, 1, 2);
			var shown = new List<Sprite> { renderer.sprite };
			for (int i = 0; i < 2; i++) {
				Frames(12);
				shown.Add(renderer.sprite);
			}
			// Frame 1 of the range shows at once, frame 2 after 12 frames, and 12 frames later the
			// range wraps back to frame 1.
			Assert.Equal(new[] { sprites[1], sprites[2], sprites[1] }, shown);
		}

		[Fact]
		public void AComplexObjectsOrderInLayerSortsItsParts() {
			var body = new GameObject("Body").AddComponent<ComplexObject>();
			var part = new GameObject("Part");
			part.transform.SetParent(body.transform);
			SpriteRenderer renderer = part.AddComponent<SpriteRenderer>();
			part.AddComponent<RelativeOrder>();
			Frames(1);
			// One frame passes before the base order is read; setting the body's order to 3 then
			// shifts the part's order by exactly 3.
			int before = renderer.sortingOrder;
			body.OrderInLayer = 3;
			Assert.Equal(before + 3, renderer.sortingOrder);
		}

		[Fact]
		public void ALightCastingShadowsWithoutAShadowMeshLightsOn() {
			var light = new GameObject("Light", typeof(SpriteRenderer)).AddComponent<Light2D>();
			// Standard error is captured and is put back in finally, even if a step throws.
			// Turning shadows on with no shadow mesh and reactivating the object must write
			// nothing there and must leave shadows on.
			TextWriter stderr = Console.Error;
			var errors = new StringWriter();
			Console.SetError(errors);
			try {
				light.CastShadows = true;
				light.gameObject.SetActive(false);
				light.gameObject.SetActive(true);
				Frames(2);
			} finally {
				Console.SetError(stderr);
			}
			Assert.Equal("", errors.ToString());
			Assert.True(light.CastShadows);
		}
	}
}
