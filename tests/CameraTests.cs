/*
 * Camera tests, all against the one program the shared fixture started, so each test ends with
 * frames arriving again for the next. Progress is polled with WaitFor, and camera starts are
 * counted from "CAMERA,START" lines in iris.log.
 */
using irisDataBase;
using System;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static irisRefactor.Tests.ProgramFixture;

namespace irisRefactor.Tests
{
    [Collection("program")]
    public class CameraTests
    {
        private readonly ProgramFixture program;

        public CameraTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>Waits until the camera grabs and new frames keep reaching picLive.</summary>
        private void FramesArrive()
        {
            WaitFor(() => ProMemory.m_bGrabbing && ProMemory.findingEyes && program.Form.picLive.Image != null);
            Image first = program.Form.picLive.Image;
            // A second, different image proves frames keep arriving, not just one left over.
            WaitFor(() => program.Form.picLive.Image != first && program.Form.picLive.Image != null);
        }

        private static int CameraStarts()
        {
            return Regex.Matches(Log(), "CAMERA,START").Count;
        }

        [Fact]
        public void Start_loads_the_code_list_and_listens()
        {
            Assert.Contains(program.StartList, p => p.id == "start" && p.name == "张三" && p.left_code == "AAEC");
            Assert.Contains("开始监听...9500", Log());
        }

        [Fact]
        public void Timer_tick_connects_the_camera_and_frames_reach_picLive()
        {
            WaitFor(() => CameraStarts() > 0);
            // Once the camera has started, the local connection is expected to be closed.
            Assert.Equal(ConnectionState.Closed, DatabaseLocal.mySqlConnect.State);
            FramesArrive();
        }

        [Fact]
        public void Exception_callback_reconnects()
        {
            WaitFor(() => ProMemory.CallBackFunc != null);
            int starts = CameraStarts();
            // Invoked on the test thread and counted at once, so the reconnect must be finished
            // when the call returns.
            ProMemory.CallBackFunc(1, IntPtr.Zero);
            Assert.Equal(starts + 1, CameraStarts());
            FramesArrive();
        }

        [Fact]
        public void TriggerOn_waits_for_the_sensor_then_grabs()
        {
            FramesArrive();
            // With the sensor at 0, ContinuousShot_TriggerOn is expected to block on its own
            // thread with isWait set, grabbing stopped and the image cleared.
            ProMemory.IoControllService.SensorVal = 0;
            Thread standby = new Thread(ProMemory.cameraController.ContinuousShot_TriggerOn);
            standby.Start();
            WaitFor(() => ProMemory.isWait && !ProMemory.m_bGrabbing && program.Form.picLive.Image == null);
            Thread.Sleep(1000);
            Assert.True(standby.IsAlive && !ProMemory.m_bGrabbing && program.Form.picLive.Image == null);

            // Setting it to 1 must release the thread within 5 seconds and bring frames back.
            ProMemory.IoControllService.SensorVal = 1;
            Assert.True(standby.Join(5000));
            Assert.False(ProMemory.isWait);
            FramesArrive();
        }

        [Fact]
        public void CloseCamera_stops_grabbing()
        {
            FramesArrive();
            ProMemory.cameraController.CloseCamera();
            Assert.False(ProMemory.m_bGrabbing);
            // 300 ms is longer than the 200 ms between frames, so an image already posted lands
            // before the last one is recorded.
            Thread.Sleep(300);
            Image last = program.Form.picLive.Image;
            Thread.Sleep(1000);
            Assert.Same(last, program.Form.picLive.Image);

            // Reconnects through the exception callback so later tests find the camera running.
            ProMemory.CallBackFunc(1, IntPtr.Zero);
            FramesArrive();
        }
    }
}
