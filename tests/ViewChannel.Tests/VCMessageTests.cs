/*
 * These tests check VCMessage by itself. A message serialised with ToString must parse back with
 * the same fields, and a PriorityQueue of messages must dequeue by severity. ParseMessage must
 * reject other payloads with INVALID_PARAMETER and a null message.
 */
using System.Collections.Generic;
using Mirora.R3D.Common;
using Xunit;

namespace Mirora.R3D.ViewChannel.Tests
{
    public class VCMessageTests
    {
        [Fact]
        public void WirePayloadReadsBackAndQueuesCriticalFirst()
        {
            var queue = new PriorityQueue<VCMessage>();
            // The severities are enqueued out of priority order, so the dequeue order must come
            // from the queue and not from insertion.
            foreach (var severity in new[] { MessageSeverities.INFORMATION, MessageSeverities.CRITICAL, MessageSeverities.WARNING, MessageSeverities.ANNOUNCEMENT })
            {
                // Two receivers and content containing a semicolon check that neither the list nor
                // the separator is lost in the round trip.
                string payload = new VCMessage("WS01", new List<string> { "WS02", "WS03" }, severity, MessageContentTypes.IMAGE, "aGk=;x").ToString();
                VCMessage message;
                Assert.True(VCMessage.ParseMessage(payload, out message).IsSuccess);
                Assert.Equal("WS01", message.Sender);
                Assert.Equal(new[] { "WS02", "WS03" }, message.Receivers);
                Assert.Equal(MessageContentTypes.IMAGE, message.ContentType);
                Assert.Equal("aGk=;x", message.Content);
                queue.Enqueue(message);
            }
            var order = new List<MessageSeverities>();
            while (queue.Count() > 0)
                order.Add(queue.Dequeue().Severity);
            // CRITICAL comes out first and INFORMATION last, with ANNOUNCEMENT placed ahead of
            // WARNING.
            Assert.Equal(new[] { MessageSeverities.CRITICAL, MessageSeverities.ANNOUNCEMENT, MessageSeverities.WARNING, MessageSeverities.INFORMATION }, order);
        }

        /// <summary>
        /// Both plain text and the literal null must be refused, not only text that fails to parse.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData("null")]
        public void ParseMessageRejectsOtherPayloads(string payload)
        {
            VCMessage message;
            MethodResult result = VCMessage.ParseMessage(payload, out message);
            Assert.Equal((int)ErrorCode.INVALID_PARAMETER, result.ReturnCode);
            Assert.Null(message);
        }
    }
}
