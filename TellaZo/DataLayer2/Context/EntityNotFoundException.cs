/*
 * Exception that carries the name and uuid of an entity that was not found. The two-argument
 * constructor builds its message from both, for example "Person not found, uuid=<guid>".
 */
using System;

namespace TellaZo.DataLayer2.Context
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string name, Guid uuid, string message) : base(message)
        {
            this.Name = name;
            this.Uuid = uuid;
        }

        public EntityNotFoundException(string name, Guid uuid) : base($"{name} not found, uuid={uuid}")
        {
            this.Name = name;
            this.Uuid = uuid;
        }

        public string Name { get; }
        public Guid Uuid { get; }
    }
}
