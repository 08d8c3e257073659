/*
 * Exception subclass with only a parameterless constructor, so it carries the default message.
 */
using System;

namespace VelvaVio.FSCBufferObjects.Exceptions
{
	class SendErrorException : Exception
	{
        public SendErrorException()
        {

        }
	}
}
