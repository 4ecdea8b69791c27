namespace Inside.IntegraDocs
{
    /// <summary>
    /// Corpo JSON das chamadas às APIs do IntegraDocs: o valor vai em "Data".
    /// </summary>
    public class Request<T>
    {
        public Request(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
