/*
 * Fetches the book list through a RestService created for the "Book" type and turns its JSON text
 * into Book objects, reading camel-case property names.
 */
using cymeNo.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    internal class BookService
    {
        RestService restService;

        String type = "Book";

        JsonSerializerOptions _serializerOptions;

        public BookService()
        {
            restService = new RestService(type);

            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        public async Task<List<Book>> GetAllAsync()
        {
            List<Book> lists = new List<Book>();

            string tmp = await restService.GetDataAsync("abc");
            // An empty response string skips deserialization, so the caller gets the empty list
            // created above instead.
            if (tmp != "")
            {
                lists = JsonSerializer.Deserialize<List<Book>>(tmp, _serializerOptions);
            }

            return lists;
        }
    }
}
