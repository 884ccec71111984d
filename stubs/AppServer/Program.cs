// Stand-in for the application server: it hosts the gateway's WCF contract (IKNmRPrsAWCF) over
// net.tcp on 127.0.0.1, one Session object per connection, so that the gateway's calls can run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRPrsABD.ServiceReference;

namespace AppServer
{
    public class Program
    {
        static readonly string Namespace = typeof(IKNmRPrsAWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        readonly TcpListener listener;
        readonly List<TcpClient> connections = new List<TcpClient>();

        public static void Main(string[] args)
        {
            new Program(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public Program(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and ends every session, so that their callers find the connection lost.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
                foreach (TcpClient connection in connections) connection.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient connection = listener.AcceptTcpClient();
                    lock (connections) connections.Add(connection);
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        /// <summary>Reads the framing records of one net.tcp connection and answers each message.</summary>
        static void Serve(TcpClient connection)
        {
            Session session = new Session();
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (connection)
                {
                    Stream stream = connection.GetStream();
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00: Read(stream, 2); break; // version
                            case 0x01: case 0x03: Read(stream, 1); break; // mode, known encoding
                            case 0x02: Read(stream, ReadSize(stream)); break; // via
                            case 0x0C: stream.WriteByte(0x0B); break; // preamble end
                            case 0x06:
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(session, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                for (uint size = (uint)reply.Count; ; size >>= 7)
                                {
                                    stream.WriteByte((byte)(size < 0x80 ? size : (size & 0x7F) | 0x80));
                                    if (size < 0x80) break;
                                }
                                stream.Write(reply);
                                break;
                            case 0x07: stream.WriteByte(0x07); return; // end
                            default: return;
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        static byte[] Read(Stream stream, int size)
        {
            byte[] data = new byte[size];
            stream.ReadExactly(data);
            return data;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type, name, Namespace, new[] { typeof(object[]) });
        }

        /// <summary>
        /// Calls the operation that the request's Action names on the session, and builds its reply,
        /// or a fault with the text of what the session threw.
        /// </summary>
        static Message Dispatch(Session session, Message request)
        {
            string operation = request.Headers.Action.Substring(request.Headers.Action.LastIndexOf('/') + 1);
            MethodInfo method = typeof(IKNmRPrsAWCF).GetMethod(operation);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(operation, Namespace);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut) continue;
                body.MoveToContent();
                args[i] = Serializer(Unref(parameters[i].ParameterType), parameters[i].Name).ReadObject(body);
            }
            Message reply;
            try
            {
                object result = method.Invoke(session, args);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new Body(writer =>
                    {
                        writer.WriteStartElement(operation + "Response", Namespace);
                        if (method.ReturnType != typeof(void))
                            Serializer(method.ReturnType, operation + "Result").WriteObject(writer, result);
                        for (int i = 0; i < parameters.Length; i++)
                            if (parameters[i].ParameterType.IsByRef)
                                Serializer(Unref(parameters[i].ParameterType), parameters[i].Name).WriteObject(writer, args[i]);
                        writer.WriteEndElement();
                    }));
            }
            catch (TargetInvocationException e)
            {
                reply = Message.CreateMessage(request.Version, "http://www.w3.org/2005/08/addressing/soap/fault",
                    new Body(writer =>
                    {
                        writer.WriteStartElement("s", "Fault", Soap12);
                        writer.WriteStartElement("Code", Soap12);
                        writer.WriteElementString("Value", Soap12, "s:Receiver");
                        writer.WriteEndElement();
                        writer.WriteStartElement("Reason", Soap12);
                        writer.WriteStartElement("Text", Soap12);
                        writer.WriteAttributeString("xml", "lang", null, "es");
                        // Unlike a WCF ServiceHost, which by default hides the message of any
                        // exception other than a FaultException behind a generic internal-error
                        // text, this stub sends the message of whatever the session threw, with
                        // the language fixed to es.
                        writer.WriteString(e.InnerException.Message);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }));
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static Type Unref(Type type)
        {
            return type.IsByRef ? type.GetElementType() : type;
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
