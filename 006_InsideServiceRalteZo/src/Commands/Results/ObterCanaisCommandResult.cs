/*
 * Holds the channel list returned by a channel query and flattens it into one text line for
 * display or logging.
 */
using System.Collections.Generic;
using Inside.Service.RalteZo.Dto;

namespace Inside.Service.RalteZo.Commands.Results
{
    public class ObterCanaisCommandResult
    {
        public IEnumerable<CanalWhatsAppDto> Data { get; set; }

        /// <summary>
        /// Appends each channel's own text followed by " / ", so two channels give "A / B / ",
        /// ending with a separator.
        /// </summary>
        public override string ToString()
        {
            string details = string.Empty;

            foreach (var item in Data)
            {
                details = details + $"{ item.ToString() } / ";
            }

            return details;
        }
    }
}
