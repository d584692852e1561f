// Fills a list page's table (Pages/Shared/_ListTablePartial.cshtml) from the program's API: one
// page of rows at a time, sorted by the column whose title was clicked last (again: the other way),
// each row linking to its view page. Columns follow the checkboxes above the table.
(function () {
    var table = document.querySelector("table.list");
    var heads = Array.prototype.slice.call(table.tHead.rows[0].cells);
    var pager = table.nextElementSibling;
    var state = { draw: 0, skip: 0, pageSize: 25, total: 0, sortColumn: "", sortDirection: "asc" };

    function load() {
        var url = new URL(table.dataset.url, location.href);
        url.searchParams.set("draw", ++state.draw);
        url.searchParams.set("skip", state.skip);
        url.searchParams.set("pageSize", state.pageSize);
        if (state.sortColumn) {
            url.searchParams.set("sortColumn", state.sortColumn);
            url.searchParams.set("sortDirection", state.sortDirection);
        }
        fetch(url, { credentials: "same-origin" }).then(function (response) {
            return response.json();
        }).then(function (answer) {
            if (answer.draw != state.draw) {
                return;
            }
            state.total = answer.recordsFiltered;
            table.tBodies[0].replaceChildren.apply(table.tBodies[0], answer.data.map(row));
            var last = Math.min(state.skip + answer.data.length, state.total);
            pager.querySelector("span").textContent = state.total == 0 ? "No rows" : "Rows " + (state.skip + 1) + "-" + last + " of " + state.total;
        });
    }

    function row(item) {
        var tr = document.createElement("tr");
        var linked = false;
        heads.forEach(function (head) {
            var td = tr.insertCell();
            var value = head.dataset.field ? item[head.dataset.field] : "";
            var text = value == null ? "" : String(value);
            td.hidden = head.hidden;
            if (!head.hidden && !linked) {
                linked = true;
                var a = document.createElement("a");
                a.href = table.dataset.link + item.id;
                a.textContent = text || "view";
                td.appendChild(a);
            } else {
                td.textContent = text;
            }
        });
        return tr;
    }

    heads.forEach(function (head) {
        head.addEventListener("click", function () {
            var title = head.textContent.trim();
            state.sortDirection = state.sortColumn == title && state.sortDirection == "asc" ? "desc" : "asc";
            state.sortColumn = title;
            state.skip = 0;
            load();
        });
    });

    pager.querySelectorAll("button").forEach(function (button) {
        button.addEventListener("click", function () {
            var skip = state.skip + Number(button.dataset.step) * state.pageSize;
            if (skip >= 0 && skip < state.total) {
                state.skip = skip;
                load();
            }
        });
    });

    document.querySelectorAll("input[data-column]").forEach(function (box) {
        box.addEventListener("change", function () {
            heads[Number(box.dataset.column)].hidden = !box.checked;
            load();
        });
    });

    load();
})();
