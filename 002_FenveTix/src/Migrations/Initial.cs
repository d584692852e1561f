using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace FenveTix.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
    }
}
