/*
 * Checks that ResponseMessage throws ArgumentException for short text and also for zeroed bytes of
 * the full ResponseMessage.Length, so correct length alone is not accepted.
 */
using System;
using System.Net;
using System.Text;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;
using Xunit;

namespace Seldelio.DctEthernetComms.Tests
{
    public class ResponseMessageTests
    {
        [Fact]
        public void NonReplyBytesAreRefused()
        {
            Assert.Throws<ArgumentException>(() => new ResponseMessage(Encoding.ASCII.GetBytes("hello")));
            Assert.Throws<ArgumentException>(() => new ResponseMessage(new byte[ResponseMessage.Length]));
        }
    }
}
