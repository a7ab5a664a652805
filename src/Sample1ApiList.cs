/*
 * Callback interfaces that the networking layer calls back into: one for HTTP text, texture or
 * failure results, matched by request tag, and one for raw socket bytes and connection events.
 * BGSocketState lists the socket's states.
 */
#region 登录相关
public interface BGIRequestResult
{
    void requestSuccessed(string responeStr, int requestTag);
    void requestSuccessedTexture(UnityEngine.Texture texture, int requestTag);  
    void requestFail(int requestTag);
}
#endregion

#region socket 功能
public interface BGISocket
{
    void receiveData(byte[] receiveData); //这里从网络模块返回到程序模块只有字节数组类型，因此数据解析任务将由IBGSocket的实现类处理。
    void socketConnected();
    void scoketDiconnected();
    void socketConnectFail();
}

public enum BGSocketState
{
    idle,
    connected,
    received,
    disconnected,
    pleaseDisconnect,
    connectFail
}
#endregion
