/*
 * Tests the named-pipe protocol a game uses: each request is one line of the form
 * "type:...;data:..." and each answer one line back. PipeManager holds the current user and the
 * pending connection events that its handle method reads, and Server listens on Server.PipeName
 * and answers with them. Because PipeManager is a singleton, each test sets the events it polls
 * for.
 */
using System;
using System.IO;
using System.IO.Pipes;
using seldanix.GameComm;
using seldanix.Pipe;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class PipeTests
    {
        public PipeTests(StoreServerFixture fixture)
        {
        }

        [Fact]
        public void AGameAsksForTheUserAndPollsCallbacksOverThePipe()
        {
            PipeManager manager = PipeManager.GetInstance();
            manager.CurrentUser = new PipeUser { Email = "tester@example.com", NickName = "星帆测试员", Id = 10001, Gender = "male" };
            // serverConnected queues event 101 and serverConnectFailure(7) queues 102 with reason
            // 7; polling for 101, 102 and 103 below answers "101;102:7", since no 103 is pending.
            manager.serverConnected();
            manager.serverConnectFailure(7);
            Server.GetInstance().Start();
            try
            {
                using (var pipe = new NamedPipeClientStream(".", Server.PipeName, PipeDirection.InOut))
                {
                    // Waits at most five seconds for the server to accept the connection.
                    pipe.Connect(5000);
                    var reader = new StreamReader(pipe);
                    var writer = new StreamWriter(pipe) { AutoFlush = true };
                    // ask writes one request line and blocks for one reply line; AutoFlush sends
                    // the request at once, without which the read would wait forever.
                    Func<string, string> ask = request => { writer.WriteLine(request); return reader.ReadLine(); };

                    Assert.Equal("tester@example.com", ask("type:function;data:CurrentUser.Email"));
                    Assert.Equal("星帆测试员", ask("type:function;data:CurrentUser.NickName"));
                    Assert.Equal("10001", ask("type:function;data:CurrentUser.ID"));
                    Assert.Equal("male", ask("type:function;data:CurrentUser.Gender"));
                    // The password is never given out: the reply is an empty line.
                    Assert.Equal("", ask("type:function;data:CurrentUser.Password"));
                    Assert.Equal("type:callback;data:[101;102:7]", ask("type:callback;data:[101;102;103]"));
                    // An unknown request type still gets an empty line, so requests and replies
                    // stay in step.
                    Assert.Equal("", ask("type:unknown;data:x"));
                }
            }
            finally
            {
                Server.GetInstance().Stop();
            }
        }

        [Fact]
        public void LogoutTurnsConnectedIntoDisconnectedWithItsReason()
        {
            PipeManager manager = PipeManager.GetInstance();
            manager.serverConnected();
            // Disconnecting replaces the pending connected event, so the poll for all three
            // returns only 103 with its reason 0.
            manager.serverDisconnected(0);

            Assert.Equal("type:callback;data:[103:0]", manager.handle("type:callback;data:[101;102;103]"));
        }
    }
}
