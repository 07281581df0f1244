/*
 * Body of the create user task request: the jump-list task's title and the absolute URL it opens.
 */
namespace Portal.Services.Models;

public class CreateUserTaskRequest
{
    public string? Url { get; set; }

    public string? Title { get; set; }
}
