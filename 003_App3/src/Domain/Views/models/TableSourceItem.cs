/*
 * Table row value type shared by the pickers: title, subtitle, image, and an ID that maps a
 * selection back to a record, an index or a marker. As a struct, its array elements are edited in
 * place.
 */
using App3.Domain.DB;
using App3.Domain.Intefaces;
using App3.Domain.Views.interfaces;
using App3.Domain.Views.models;
using GLRendering.GLComponents.Interfaces;


namespace App3.Domain.Views.models
{
    public struct TableSourceItem
    {
        public string Text { get; set; }
        public string Subtext { get; set; }
        public IImage ImageFile { get; set; }
        public int ID { get; set; }
    }
}
