namespace Meltalix.Core.SocketModel
{
    /// <summary>
    /// What requests and responses share: the handler name, a transaction id and a JSON payload.
    /// Its JSON text is what travels on the wire.
    /// </summary>
    public abstract class SocketMessage
    {
        public string TranID { get; set; }

        public string Method { get; set; }

        public string Data { get; set; }

        public void SetData(object data)
        {
            Data = SerializationService.SerializationToJson(data);
        }

        public T ParseData<T>()
        {
            return string.IsNullOrEmpty(Data) ? default(T) : SerializationService.DeserializeJsonTo<T>(Data);
        }

        public override string ToString()
        {
            return SerializationService.SerializationToJson(this);
        }
    }
}
