using Microsoft.Win32.SafeHandles;
using SOLSALIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SOLSALIO.Tests
{
    /// <summary>
    /// The live-input job: FWGetDeviceState reads a wheel's FileStreamDeviceData and hands each
    /// report to recvDataRaw, as MainWindow joins them.
    /// </summary>
    public class FWGetDeviceStateTests
    {
        private const int ReportLength = 30;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The wheel's input stream is the read end of an anonymous pipe, so a read blocks until a
        /// report is written, as a device's does. The read loop starts and its listener is attached
        /// as MainWindow does it.
        /// </summary>
        private sealed class PipeWheel : IDisposable
        {
            private readonly AnonymousPipeServerStream m_writer = new AnonymousPipeServerStream(PipeDirection.Out);
            public readonly FWheel Wheel = new FWheel();
            public readonly List<byte[]> Reports = new List<byte[]>();
            public readonly SemaphoreSlim Received = new SemaphoreSlim(0);
            public readonly FWGetDeviceState State;

            public PipeWheel(FW_FILTER_USB_WHEELTYPE wheelType)
            {
                Wheel.WheelType = wheelType;
                Wheel.Capabilities = new Win32.HIDP_CAPS { InputReportByteLength = ReportLength };
                SafeFileHandle readEnd = new SafeFileHandle(m_writer.ClientSafePipeHandle.DangerousGetHandle(), false);
                Wheel.FileStreamDeviceData = new FileStream(readEnd, FileAccess.Read, ReportLength);
                State = new FWGetDeviceState(Wheel, true);
                State.recvDataRaw += OnReport;
            }

            private void OnReport(ref byte[] report)
            {
                lock (Reports)
                {
                    Reports.Add(report);
                }
                Received.Release();
            }

            public void Write(byte first)
            {
                byte[] report = new byte[ReportLength];
                report[0] = first;
                m_writer.Write(report, 0, report.Length);
                m_writer.Flush();
            }

            public void Dispose()
            {
                State.CleanUp();
                m_writer.Dispose();
            }
        }

        [Fact]
        public void CsleWheelRearmsAndDeliversEveryReportInOrder()
        {
            using (PipeWheel pipe = new PipeWheel(FW_FILTER_USB_WHEELTYPE.CSLE))
            {
                pipe.Write(1);
                pipe.Write(2);

                Assert.True(pipe.Received.Wait(Timeout));
                Assert.True(pipe.Received.Wait(Timeout));
                Assert.Equal(new byte[] { 1, 2 }, new[] { pipe.Reports[0][0], pipe.Reports[1][0] });
                Assert.All(pipe.Reports, r => Assert.Equal(ReportLength, r.Length));
            }
        }

        [Fact]
        public void OtherWheelDeliversOneReportPerRead()
        {
            using (PipeWheel pipe = new PipeWheel(FW_FILTER_USB_WHEELTYPE.CSL))
            {
                pipe.Write(1);
                Assert.True(pipe.Received.Wait(Timeout));
                // No read is pending now, so the second report waits in the pipe.
                pipe.Write(2);
                Assert.False(pipe.Received.Wait(TimeSpan.FromMilliseconds(500)));

                Assert.True(pipe.State.ReadInputFromDevice());
                Assert.True(pipe.Received.Wait(Timeout));
                Assert.Equal(new byte[] { 1, 2 }, new[] { pipe.Reports[0][0], pipe.Reports[1][0] });
            }
        }

        /// <summary>
        /// A stream whose reads complete at once and fail in EndRead with an IOException, as a
        /// removed device's do. Reads past the second stay pending, so a re-arm shows in Reads
        /// rather than looping.
        /// </summary>
        private sealed class RemovedDeviceStream : FileStream
        {
            public int Reads;

            public RemovedDeviceStream(string path) : base(path, FileMode.Open, FileAccess.Read)
            {
            }

            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                TaskCompletionSource<int> read = new TaskCompletionSource<int>(state);
                if (++Reads <= 2)
                {
                    read.SetResult(0);
                    callback(read.Task);
                }
                return read.Task;
            }

            public override int EndRead(IAsyncResult asyncResult)
            {
                throw new IOException("The device is not connected.");
            }
        }

        [Fact]
        public void RemovedDeviceRaisesDisconnectedOnceAndStopsReading()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (RemovedDeviceStream stream = new RemovedDeviceStream(path))
                {
                    FWheel wheel = new FWheel();
                    wheel.WheelType = FW_FILTER_USB_WHEELTYPE.CSLE;
                    wheel.Capabilities = new Win32.HIDP_CAPS { InputReportByteLength = ReportLength };
                    wheel.FileStreamDeviceData = stream;
                    // The constructor's read fails before any listener is attached.
                    FWGetDeviceState state = new FWGetDeviceState(wheel, true);
                    int disconnected = 0;
                    int reports = 0;
                    state.deviceDisconnected += () => disconnected++;
                    state.recvDataRaw += (ref byte[] report) => reports++;

                    state.ReadInputFromDevice();

                    Assert.Equal(1, disconnected);
                    Assert.Equal(0, reports);
                    Assert.Equal(2, stream.Reads);
                    state.CleanUp();
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
