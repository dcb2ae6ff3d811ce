/// <summary>
/// Callback signature passing a TcpServer together with one SocketConnection.
/// </summary>
internal delegate void ServerSocketCallback(ListenerApp.Sockets.TcpServer server, SocketTransport.SocketConnection socket);
