namespace WebApiServiceMobile.Models.V2.SoWill
{
    /// <summary>
    /// A SoWill zone as exchanged with the app; the copy goes both ways property by property.
    /// </summary>
    public class ZonaModel : Zonas
    {
        public ZonaModel ConvertPropertiesToModel(Zonas zona)
        {
            foreach (var propriedade in typeof(Zonas).GetProperties())
                propriedade.SetValue(this, propriedade.GetValue(zona));
            return this;
        }

        public Zonas ConvertPropertiesFromModel(ZonaModel zonaModel)
        {
            var zona = new Zonas();
            foreach (var propriedade in typeof(Zonas).GetProperties())
                propriedade.SetValue(zona, propriedade.GetValue(zonaModel));
            return zona;
        }
    }
}
