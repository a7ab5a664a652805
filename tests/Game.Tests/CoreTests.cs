/*
 * Checks the shared building blocks: Res counting loads and dumps and caching released entries,
 * MonoApplication's main-thread queue and helper thread, the back key listeners, RoomData, beans,
 * Player JSON and the number formats. Parallel runs are turned off for the assembly, since these
 * tests share static state such as Res's tables and the frames.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The small parts every job rests on: the resource cache, the main-thread queue, the worker thread, the back key,
// the data beans and their JSON, the amounts as text.
public class CoreTests {
	/// <summary>
	/// Swaps Console.Out for a StringWriter while the action runs and restores it in finally, even
	/// when the action throws, so Res's log lines come back as text.
	/// </summary>
	internal static string Console(Action action) {
		var was = System.Console.Out;
		var log = new StringWriter();
		System.Console.SetOut(log);
		try { action(); } finally { System.Console.SetOut(was); }
		return log.ToString();
	}

	/// <summary>
	/// Returns names in the order Res.CachedResource enumerates them, which the tests read as
	/// oldest released first.
	/// </summary>
	static List<string> Cached() {
		var names = new List<string>();
		var e = Res.CachedResource.GetEnumerator();
		while(e.MoveNext()) { names.Add(e.Current.name); }
		return names;
	}

	[Fact]
	public void ResCountsUsersReusesReleasedEntriesAndLogsASecondDump() {
		Frames.Reset();
		var prefab = Res.Load("Tests/Dialog");
		Assert.Same(prefab, Res.Load("Tests/Dialog"));
		// Two loads of one path share one object and count two users.
		Assert.Equal(2, Res.PendingResources["Tests/Dialog"].reference);
		Assert.True(Res.Dump("Tests/Dialog", null));
		Assert.Contains("Tests/Dialog", Res.PendingResources.Keys);
		// The first dump only lowers the count. The second moves the entry out of the pending
		// table and into the cache.
		Assert.True(Res.Dump("Tests/Dialog", null));
		Assert.DoesNotContain("Tests/Dialog", Res.PendingResources.Keys);
		Assert.Contains("Tests/Dialog", Cached());

		// Loading again takes the same object back out of the cache with a count of 1.
		Assert.Same(prefab, Res.Load("Tests/Dialog"));
		Assert.Equal(1, Res.PendingResources["Tests/Dialog"].reference);
		Assert.DoesNotContain("Tests/Dialog", Cached());
		Assert.True(Res.Dump("Tests/Dialog", null));

		// A dump after the count reached zero logs, still returns true, and leaves the entry out
		// of the cache. One more dump finds nothing loaded and returns false.
		string log = Console(() => Assert.True(Res.Dump("Tests/Dialog", null)));
		Assert.Contains("already have been dumped", log);
		Assert.DoesNotContain("Tests/Dialog", Cached());
		log = Console(() => Assert.False(Res.Dump("Tests/Dialog", null)));
		Assert.Contains("no resouce loaded", log);
	}

	[Fact]
	public void ResKeepsTheTwentyLatestReleasedEntries() {
		Frames.Reset();
		// Loads and dumps 21 entries, Item0 to Item20, one more than the cache keeps, so the
		// oldest, Item0, is pushed out.
		for(int i = 0; i <= 20; i++) {
			Res.Load("Tests/Item" + i);
			Res.Dump("Tests/Item" + i, null);
		}
		var cached = Cached().FindAll(n => n.StartsWith("Tests/Item"));
		Assert.Equal(20, cached.Count);
		Assert.Equal("Tests/Item1", cached[0]);
		Assert.DoesNotContain("Tests/Item0", cached);

		// Loading Item7 takes it out of the cache and closes the gap between Item6 and Item8.
		Res.Load("Tests/Item7");
		Assert.DoesNotContain("Tests/Item7", Cached());
		Assert.Equal(new[] { "Tests/Item6", "Tests/Item8" }, Cached().GetRange(Cached().IndexOf("Tests/Item6"), 2));
	}

	[Fact]
	public void TheBackKeyAsksTheLastListenerFirstAndAFalseAnswerStopsIt() {
		Frames.Reset();
		MonoApplication.CreateMono();
		var asked = new List<string>();
		MonoApplication.OnBackKey first = () => { asked.Add("first"); return true; };
		MonoApplication.OnBackKey second = () => { asked.Add("second"); return false; };
		MonoApplication.OnBackKey third = () => { asked.Add("third"); return true; };
		MonoApplication.RegisteOnBackKeyListener(first);
		MonoApplication.RegisteOnBackKeyListener(second);
		MonoApplication.RegisteOnBackKeyListener(third);

		Device.Do("back");

		Assert.Equal(new[] { "third", "second" }, asked);
		// MonoApplication keeps the listeners statically, so they are removed before later tests
		// press the key.
		MonoApplication.UnregisteOnBackKeyListener(first);
		MonoApplication.UnregisteOnBackKeyListener(second);
		MonoApplication.UnregisteOnBackKeyListener(third);
	}

	[Fact]
	public void WorkFromAnotherThreadRunsOnTheMainThreadAtTheNextFixedUpdate() {
		Frames.Reset();
		MonoApplication.CreateMono();
		int mainThread = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
		var socketThread = new Thread(() => MonoApplication.RunOnMonoThread(args => ranOn = Thread.CurrentThread.ManagedThreadId));
		socketThread.Start();
		socketThread.Join();
		// The other thread only queues the work, so nothing runs until a frame is stepped.
		Assert.Equal(0, ranOn);

		Frames.Step();

		Assert.Equal(mainThread, ranOn);
	}

	[Fact]
	public void BackgroundWorkRunsOnTheHelperThreadWhichSleepsAndWakesForMore() {
		var ranOn = new BlockingCollection<int>();
		MonoApplication.RunOnNoneMonoThread(args => ranOn.Add(Thread.CurrentThread.ManagedThreadId));
		int first;
		// The first item runs on a thread other than the test's. After 200 ms idle, the second
		// item runs on that same thread.
		Assert.True(ranOn.TryTake(out first, 5000));
		Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, first);
		Thread.Sleep(200);

		MonoApplication.RunOnNoneMonoThread(args => ranOn.Add(Thread.CurrentThread.ManagedThreadId));

		int second;
		Assert.True(ranOn.TryTake(out second, 5000));
		Assert.Equal(first, second);
	}

	[Fact]
	public void RoomDataKeepsItsRoomsAndAddressesWhenAReplyIsNoList() {
		RoomData data = new RoomData();
		data.LoadRoomInfos("[{\"roomtype\":\"1\",\"goldslimit\":\"1000\"}]");
		data.LoadRoomAddrs("[{\"host\":\"127.0.0.1\",\"port\":\"8181\"}]");

		// An empty string and an object in place of a list leave the loaded rooms and addresses as
		// they were.
		data.LoadRoomInfos("");
		data.LoadRoomAddrs("{}");

		Assert.Equal(1000L, data.roomInfos["1"].lowGolds);
		Assert.Equal(8181, Assert.Single(data.roomAddrs).port);
	}

	[Fact]
	public void WorkAddedJustAsTheHelperRunsOutOfWorkStillRuns() {
		var ran = new AutoResetEvent(false);
		// Each item is added only after the previous one has run, so every add lands just as the
		// helper runs out of work.
		for(int i = 0; i < 2000; i++) {
			MonoApplication.RunOnNoneMonoThread(args => ran.Set());
			Assert.True(ran.WaitOne(5000), "item " + i + " never ran");
		}
	}

	[Fact]
	public void WorkAddedFromSeveralThreadsAtOnceAllRuns() {
		int ran = 0;
		var adders = new List<Thread>();
		// Four threads add 20,000 items each, 80,000 in all, and the count is polled for up to 10
		// s.
		for(int t = 0; t < 4; t++) {
			adders.Add(new Thread(() => { for(int i = 0; i < 20000; i++) { MonoApplication.RunOnNoneMonoThread(args => Interlocked.Increment(ref ran)); } }));
		}
		adders.ForEach(t => t.Start());
		adders.ForEach(t => t.Join());

		var until = DateTime.Now.AddSeconds(10);
		while(ran < 80000 && DateTime.Now < until) { Thread.Sleep(10); }
		Assert.Equal(80000, ran);
	}

	[Fact]
	public void ABooleanStoredInABeanReadsBack() {
		var bean = new DependencyBean();
		bean.SET("sound", true);
		Assert.True(bean.GET("sound", false));
	}

	[Fact]
	public void ValuesInNestedObjectsAndInArraysOfObjectsReachThePlayer() {
		var player = new Player();
		// "charms" arrives as the string "12" inside an array of objects and still reads as the
		// number 12.
		player.FromJson("{\"uid\":\"7\",\"info\":{\"nickname\":\"Lin\"},\"stats\":[{\"level\":3},{\"charms\":\"12\"}]}");
		Assert.Equal("7", player.Uid);
		Assert.Equal("Lin", player.nickname);
		Assert.Equal(3, player.Level);
		Assert.Equal(12, player.Charms);
	}

	[Fact]
	public void GoldBetweenTenThousandAndAHundredMillionShowsInThousands() {
		Assert.Equal("50K", GameUtils.NormalizeGoldStr(50000));
	}

	[Fact]
	public void ASixDigitAmountFitsALengthLimitOfThree() {
		Assert.Equal("123K", NumberUtil.formatLongNumber("123456", 3));
	}
}
