using System.Collections.Generic;
using System.Reflection;
using Butcher.Core;
using Butcher.Core.GameMath;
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
				Assert.True(lazy.Value.x >= last - 1e-3f);
				last = lazy.Value.x;
				linear.ProcessLinear();
			}
			Assert.Equal(new Vector2(100, 0), lazy.Value);
			Assert.Equal(1f, linear.Value);
		}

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
			Assert.Same(first, ObjectPool.Next(prefab));
			ObjectPool.Done(first);
			Assert.Equal(1, first.reset);
			ObjectPool.DeactivateAll();
			Assert.False(second.gameObject.activeSelf);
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
		}
	}
}
